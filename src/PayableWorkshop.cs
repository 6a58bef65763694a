/*
 * Builds one catapult per workshop. It can be paid only while no catapult is tracked. Paying
 * spawns the prefab 1.2 units beside the workshop, toward its side, at height 1, parented to the
 * workshop's grandparent and mirrored on the left side. The setter lets other code replace or
 * clear the tracked catapult.
 */
using UnityEngine;

public class PayableWorkshop : Payable {
    public WorkableCatapult catapultPrefab;
    public Kingdom.Side side;

    WorkableCatapult _catapult;

    public WorkableCatapult catapult {
        set { _catapult = value; }
    }

    public override bool CanPay() {
        return base.CanPay() && _catapult == null;
    }

    public override void Pay() {

        var posX = side == Kingdom.Side.Left ? -1.2f : 1.2f;

        _catapult = Instantiate(catapultPrefab);
        _catapult.side = side;
        _catapult.transform.parent = transform.parent.parent;
        // The z is taken from the catapult's FixedTransform instead of from the workshop.
        _catapult.transform.position = new Vector3(transform.position.x + posX, 1.0f, _catapult.GetComponent<FixedTransform>().z);
        _catapult.transform.localScale = new Vector3(side == Kingdom.Side.Left ? -1 : 1, 1.0f, 1.0f);
    }
}
