/*
 * Tracks the enemies of one horde and totals their max hit points as they are added. After
 * AllSpawned, each removal may trigger a retreat: when none remain, or when the survivors' max hit
 * points fall to the retreat fraction of the total. A retreat orders every enemy back and notifies
 * the controller. GetMiddle recomputes the horde's extent and smoothed speed at most once per
 * Time.time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class Horde {

    public bool disbanded { get; private set; }
    
	private EnemyController _enemyController;
    
    private float _width;
    private float _left;
    private float _right;
    private float _lastUpdate;
    private float _middle;
    private float _speed;
    private int _totalStrength;
    private float _retreatAtStrength;
    private bool _allSpawned;
    
	private List<Enemy> _enemies;

	public Horde(EnemyController enemyController, float retreatAtStrength)
    {
        _enemyController = enemyController;
        _retreatAtStrength = retreatAtStrength;
        // Width defaults to 20 until AllSpawned measures the real spread.
        _width = 20;
		_enemies = new List<Enemy>();
	}

	public void AddEnemy(Enemy enemy)
	{
		_enemies.Add(enemy);
		_totalStrength += enemy.GetComponent<Living>().maxHitPoints;
    }

	public void RemoveEnemy(Enemy enemy)
    {
		_enemies.Remove(enemy);
		// Before AllSpawned, losses never trigger a retreat. After disbanding, they are only
		// dropped from the list.
		if (!disbanded && _allSpawned)
		{
			if (_enemies.Count == 0)
			{
				RetreatAndDisband();
			} else
            {
				// Strength counts max HP, not current HP. With a total of 100 and a fraction of
				// 0.3, the horde retreats once survivors total 30 or less.
				int aliveStrength = _enemies.Sum(e => e.GetComponent<Living>().maxHitPoints);
				bool hordeTooWeak = aliveStrength <= _totalStrength * _retreatAtStrength;
				if (hordeTooWeak)
                {
					RetreatAndDisband();
                }
			}
		}
    }

	public void AllSpawned()
    {
		_allSpawned = true;
        GetMiddle();
        // Half the spread plus 2, so enemies from 10 to 30 give a width of 12.
        _width = ((_right - _left) / 2f) + 2f;
    }

	public void RetreatAndDisband()
    {
		disbanded = true;
		foreach (Enemy enemy in _enemies)
		{
			enemy.Retreat();
		}
		_enemyController.HordeDisbanded(this);
    }

	public float GetWidth()
	{
		return _width;
	}

	public float GetMiddle()
	{
		float deltaTime = Time.time - _lastUpdate;
		// Repeat calls in the same frame, or calls on an empty horde, return the cached middle.
		if (deltaTime > 0 && _enemies.Count > 0)
		{
			_lastUpdate = Time.time;
            _left = float.PositiveInfinity;
            _right = float.NegativeInfinity;
			for (int i = 0; i < _enemies.Count; i++)
			{
                _left = Mathf.Min(_left, _enemies[i].transform.position.x);
                _right = Mathf.Max(_right, _enemies[i].transform.position.x);
            }
            float middle = (_left + _right) * 0.5f;
			// Exponential smoothing with weight 0.1 on the new velocity. Starting from speed 0, a
			// 1-unit move in 0.5 s gives 0.2.
			_speed = 0.9f * _speed + 0.1f * (middle - _middle) / deltaTime;
			_middle = middle;
        } 
		return _middle;
	}

	public float GetAvgSpeed()
	{
		return _speed;
	}

	public float GetMoveDirection()
	{
		// Zero speed counts as moving left.
		return _speed > 0 ? 1 : -1;
	}
}
