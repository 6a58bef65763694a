/*
 * Runs a travelling merchant that can be paid once while the kingdom has shops. It spawns a Mule
 * that follows it and takes its side of the kingdom from the campfire position. Its coroutines and
 * checks are steps for an outside driver: after payment it walks to a random shop, replenishes it
 * and unloads the mule, and GoToSpawner walks back and destroys it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Merchant : Payable
{
	public float playerSpotRange;
	public Mule mulePrefab;

	TaskManager _taskManager;
	Mover _mover;
	SpriteFX _spriteFX;
	Kingdom.Side _side;
	LayerMask _layerPlayer;
	Mule _mule;
	bool _paid;

	public Transform spawner { get; set; }

	public override void Awake()
	{
		base.Awake();
		_taskManager = Require.Component<TaskManager>(this);
		_mover = Require.Component<Mover>(this);
		_spriteFX = Require.Component<SpriteFX>(this);
		_layerPlayer = LayerMask.GetMask(Layers.Player);
		_spriteFX.recolorB = ColorFunctions.RandomSkinColor();

		// Awake runs inside Instantiate, before MerchantSpawner assigns spawner, so this lookup
		// fills it first and the spawner may replace it afterwards.
		if(spawner == null)
		{
			spawner = FindObjectOfType<MerchantSpawner>().transform;
		}
	}

	public override void Start()
	{
		base.Start();
		_mule = Instantiate(mulePrefab);
		_mule.transform.position = transform.position + new Vector3(1f, 0f, 0.01f);
		_mule.Follow(gameObject);
		_side = spawner.position.x < Controllers.kingdom.campfirePosition ? Kingdom.Side.Left : Kingdom.Side.Right;
	}

	public override bool CanPay()
	{
		// Payment is accepted only once, and only if there is a shop for GoToShop to pick.
		return !_paid && base.CanPay() && Controllers.kingdom.shops.Count > 0;
	}

	public override void Pay()
	{
		_paid = true;
	}

	public IEnumerator Wander()
	{
		while (true)
		{
			// Picks a point between the spawner and 10 units past its side's forest edge, and
			// waits out each move before choosing the next.
			var border = _side == Kingdom.Side.Left ? Controllers.kingdom.leftForest - 10f : Controllers.kingdom.rightForest + 10f;
			var target = Random.Range(spawner.position.x, border);
			_taskManager.DoTask(new TaskMoveAndStay(target, 10));

			while (!_taskManager.done)
			{
				yield return null;
			}
		}
	}

	public IEnumerator Stop()
	{
		_taskManager.StopTask();
		// Rounding localScale.x keeps the current facing while stopping.
		_mover.SetSpeed(0f, Mathf.RoundToInt(transform.localScale.x));
		yield return new WaitForSeconds(8f);
	}

	public IEnumerator GoToShop()
	{
		List<PayableShop> shops = Controllers.kingdom.shops;
		// The integer Random.Range excludes its upper bound, so the index is valid whenever the
		// list is non-empty.
		PayableShop shop = shops[Random.Range(0, shops.Count)];
		_taskManager.DoTask(new TaskMoveAndStay(shop.transform.position.x));

		while (!_taskManager.done)
		{
			yield return null;
		}

		_mover.SetSpeed(0f, Mathf.RoundToInt(transform.localScale.x));
		yield return new WaitForSeconds(1f);
        shop.Replenish();
        yield return new WaitForSeconds(1f);
		_mule.SetPack(false);
	}

	public IEnumerator GoToSpawner()
	{
		_taskManager.DoTask(new TaskMoveAndStay(spawner.position.x));

		while (!_taskManager.done)
		{
			yield return null;
		}

		Destroy(gameObject);
	}

	public bool ShouldStop()
	{
		return Scanner.ScanAny(transform, playerSpotRange, _layerPlayer) != null;
	}

	public bool ShouldGoToShop()
	{
		return _paid;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if(_mule != null)
		{
			Destroy(_mule.gameObject);
		}
	}
}
