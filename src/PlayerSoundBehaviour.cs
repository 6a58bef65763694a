/*
 * Picks the walk emitter from the animator's WalkSound integer on state enter and on every update,
 * before the base behaviour plays it.
 */
using UnityEngine;

public class PlayerSoundBehaviour : SoundBehaviour
{
    public AudioEmitter[] walkSounds;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        clip = walkSounds[animator.GetInteger("WalkSound")];
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        clip = walkSounds[animator.GetInteger("WalkSound")];
        base.OnStateUpdate(animator, stateInfo, layerIndex);
    }
}
