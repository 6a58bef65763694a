using System;
using UnityEngine;

/// <summary>
/// Points at one colour channel of the Blender; GetValue reads its current blended value.
/// </summary>
[Serializable]
public class BlenderColorReference
{
    public enum Channel { AmbientColor, WaterColor }

    public Channel channel;

    public Color GetValue()
    {
        var state = Controllers.blender.state;
        return channel == Channel.WaterColor ? state.waterColor.value : state.ambientColor.value;
    }
}
