/*
 * Sells shields one at a time. It collects its ShieldIndicator children in Awake and gives each
 * its side and index in Start. It can be paid while any shield reports it can be bought. Paying
 * makes the first such shield available and plays a sound.
 */
using UnityEngine;

public class PayableShield : Payable
{
    public AudioEmitter shieldBoughtSound;
    public Kingdom.Side side;
    ShieldIndicator[] _shields;

    public ShieldIndicator[] shields { get { return _shields; } }

    public override void Awake()
    {
        base.Awake();

        _shields = this.GetComponentsInChildren<ShieldIndicator>();
    }

    public override void Start()
    {
        base.Start();

        for (int i = 0; i < _shields.Length; i++)
            _shields[i].Initialize(side, i);
    }

    public override bool CanPay()
    {
        if (!base.CanPay()) return false;

        foreach (var shield in _shields)
		    if (shield.CanBuy()) return true;

		return false;
    }

    public override void Pay()
    {
		for (int i = 0; i < _shields.Length; i++)
        {
    		ShieldIndicator shield = _shields[i];
    		if (shield.CanBuy())
            {
    			shield.status = ShieldIndicator.Status.Available;
                shieldBoughtSound.Play(transform.position, 0);
    			// Returning here limits each payment to one shield, the first buyable one in child
    			// order.
    			return;
    		}
    	}
    }
}
