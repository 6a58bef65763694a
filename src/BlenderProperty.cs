using System;

/// <summary>
/// One channel of a BlenderState3 preset. A preset takes part in a channel's blend only when enabled.
/// </summary>
[Serializable]
public class BlenderProperty<T>
{
    public bool enabled;
    public T value;
}
