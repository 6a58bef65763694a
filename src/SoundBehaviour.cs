/*
 * Plays an audio emitter when an animator state is entered and stops the last played instance on
 * exit; with syncToAnimation it replays on each animation loop.
 */
using UnityEngine;

public class SoundBehaviour : StateMachineBehaviour
{
    public AudioEmitter clip;
    public bool syncToAnimation;

    AudioEmitter _emitterInstance;
    float _normalizedTime;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _emitterInstance = clip.Play(animator.transform.position);
        _normalizedTime = 0;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (syncToAnimation)
        {
            float t = stateInfo.normalizedTime - (int) stateInfo.normalizedTime;
            // The fractional part of normalizedTime drops back when the state loops, for example
            // from 0.95 to 0.02, which triggers a replay.
            if (t < _normalizedTime)
            {
                _emitterInstance = clip.Play(animator.transform.position);
            }
            _normalizedTime = t;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (_emitterInstance != null)
        {
            _emitterInstance.Stop();
        }
    }
}
