/*
 * Lists itself with the kingdom as a free guard slot while empty. It unlists when an archer enters
 * and relists when the archer leaves.
 */
using UnityEngine;

public class GuardSlot : MonoBehaviour {

	private Archer _archer;

	public bool isAvailable
	{
		get
		{
			return _archer == null;
		}
	}

	private void Start()
	{
		if (isAvailable)
		{
			Controllers.kingdom.AddGuardSlot(this);
		}
	}

	void OnDestroy()
	{
		if (_archer != null)
		{
			_archer.ExitGuardSlot();
		}
		// The slot is removed from the kingdom even when occupied.
		Controllers.kingdom.RemoveGuardSlot(this);
	}

	public void EnterArcher(Archer archer)
	{
		_archer = archer;
		Controllers.kingdom.RemoveGuardSlot(this);
	}
	
	public void ExitArcher()
	{
		if (_archer != null)
		{
			_archer = null;
			Controllers.kingdom.AddGuardSlot(this);
		}
	}
}
