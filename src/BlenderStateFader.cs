using UnityEngine;

/// <summary>
/// A preset pushed on the Blender with its weight. The Blender moves the weight to its target over
/// the blend time; after that nothing touches it, so whoever pushed it may set weight directly.
/// </summary>
public class BlenderStateFader
{
    public readonly BlenderState3 state;
    public float weight;

    /// <summary>
    /// Pushed with the same start and end weight: its pusher drives the weight itself, so the preset
    /// stays above the faded ones and is never dropped.
    /// </summary>
    public readonly bool held;

    public bool fading { get; private set; }

    float _target;
    float _speed;

    public BlenderStateFader(BlenderState3 state, float blendTime, float fromWeight, float toWeight)
    {
        this.state = state;
        held = fromWeight == toWeight;
        _target = toWeight;
        fading = blendTime > 0f && !held;
        weight = fading ? fromWeight : toWeight;
        if (fading)
            _speed = Mathf.Abs(toWeight - fromWeight) / blendTime;
    }

    public void Update(float deltaTime)
    {
        if (!fading)
            return;
        float step = _speed * deltaTime;
        if (Mathf.Abs(_target - weight) <= step)
        {
            weight = _target;
            fading = false;
        }
        else
        {
            weight += Mathf.Sign(_target - weight) * step;
        }
    }
}
