/*
 * Pays to mark a tree for chopping. Payment is allowed only when the tree is not already marked
 * and lies less than 4 units from the forest edge. Paying deselects the tree, marks it on its
 * WorkableTree and plays an acknowledgment sound.
 */
using UnityEngine;

public class PayableTree : Payable
{
    public AudioEmitter chopAcknowledgedSound;

    ForestItem _forestItem;
    WorkableTree _workable;

    public override void Awake()
    {
        base.Awake();

        _workable = Require.Component<WorkableTree>(this);
        _forestItem = Require.Component<ForestItem>(this);
    }

    public override bool CanPay()
    {
        if (!base.CanPay()) 
            return false;

        return !_workable.IsMarked() && _forestItem.DistanceFromForestEdge() < 4;
    }

    public override void Pay()
    {
        Deselect();
        _workable.MarkForChopping();
        chopAcknowledgedSound.Play(transform.position, 0);
    }
}
