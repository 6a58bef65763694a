/*
 * Moves a worker to its assigned field and farms it in two halves, with the field's progress
 * applied at the midpoint. Farm queues a move task on TaskManager, polls until it is done, and
 * then checks that the same field is still assigned before it animates and calls ReceiveFarming.
 * Assignment and unassignment keep the field's farmer back-reference in step, and unassignment
 * remembers that field's farmhouse for resting through StayAtFarmhouse. Instances register with
 * the kingdom and keep a static count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(TaskManager))]
public class Farmer : MonoBehaviour 
{
	private TaskManager _taskManager;
	
	private Animator _animator;

	public AudioEmitter farmSound;

	#region farm
	// Farmer's target farmland.
	private Farmland _farmland;
	public Farmland target
	{
		get { return _farmland; }
		set { _farmland = value; }
	}

	// Time to complete one field unit
	public float farmTime = 4.0f;
	#endregion
	
	// remember his farmhouse for resting.
	private Farmhouse _farmhouse;
	
	#region instances
	// Instance counting for unique animation offsets.
	public static int numberOfInstances = 0;
	#endregion
	
	void Awake()
	{
		_taskManager = Require.Component<TaskManager>(this);
		
		_animator = Require.Component<Animator>(this);
		
		numberOfInstances++;
	}
	
	// Use this for initialization
	void Start () 
	{
		Controllers.kingdom.AddFarmer(this);
	}

    public int GetTaskCost(Farmland farmland)
    {
        // Remaining points plus rounded horizontal distance; for example, farmPoints 10, stage 3
        // and a distance of 4.6 give 7 + 5 = 12.
        return farmland.farmPoints - farmland.stage + Mathf.RoundToInt(Mathf.Abs(transform.position.x - farmland.transform.position.x));
    }
	
	public IEnumerator Farm()
	{
        Farmland originalFarmland = _farmland;

        _taskManager.DoTask(new TaskMoveToObject(_farmland.gameObject, false, false, 0.0f, OffsetMode.Formation));

		while (!_taskManager.done)
			yield return null;
        
        // Skips the work if the field was changed or cleared during the walk.
        if (_farmland == originalFarmland)
        {
            farmSound.Play(transform.position);
            
            _animator.SetBool("Farming", true);
            
            yield return new WaitForSeconds(farmTime * 0.5f);
            
            // The field can be unassigned, reassigned or destroyed during the first half of the work.
            if (_farmland != null && _farmland == originalFarmland)
            {
                // Progress counts at the midpoint, so the second half only finishes the animation.
                _farmland.ReceiveFarming();
                
                yield return new WaitForSeconds(farmTime * 0.5f);
            }
            
            _animator.SetBool("Farming", false);
        }
	}
	
	public void AssignToFarm()
	{
		_farmland.farmer = this;
	}
	
	public void UnassignFromFarm()
	{
		if (_farmland != null)
		{
			_farmland.farmer = null; 

            // The farmhouse comes from the field before it is dropped, so StayAtFarmhouse has a
            // destination afterwards.
            _farmhouse = _farmland.farmhouse;
		}

		_farmland = null; 
	}
	
	public IEnumerator StayAtFarmhouse()
	{
		_taskManager.DoTask(new TaskMoveAndStay(_farmhouse.transform.position.x + Random.Range(-0.5f, 0.5f), Random.Range(3.0f, 5.0f), false, false));
		
		while (!_taskManager.done)
			yield return null;
	}
	
	public bool ShouldStartFarming()
    {
        return Controllers.kingdom.isSafe && _farmland != null;
    }
    
    public bool ShouldKeepFarming()
    {
        return Controllers.kingdom.isSafe && _farmland != null;
    }
    
	public bool ShouldRestAtFarmhouse()
	{
        bool haveAnUpgrade = true;
        
        // Rest needs a remembered farmhouse above level 1 that is currently active and enabled.
        return _farmhouse != null && _farmhouse.level > 1 && _farmhouse.isActiveAndEnabled == haveAnUpgrade;
    }
	
	void OnDestroy()
	{
        // Clears the field's back-reference so the field is free for another farmer.
        if (_farmland != null)
            _farmland.farmer = null;

        Controllers.kingdom.RemoveFarmer(this);
		
		numberOfInstances--;
	}
	
}
