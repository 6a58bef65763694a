using System;

/// <summary>
/// Points at one number channel of the Blender; GetValue reads its current blended value.
/// </summary>
[Serializable]
public class BlenderFloatReference
{
    public enum Channel { Rain, Wind, Stars }

    public Channel channel;

    public float GetValue()
    {
        var state = Controllers.blender.state;
        switch (channel)
        {
            case Channel.Wind: return state.wind.value;
            case Channel.Stars: return state.stars.value;
            default: return state.rain.value;
        }
    }
}
