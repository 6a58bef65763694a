using System;

[Serializable]
public struct IntRange
{
    public int min;
    public int max;

    /// <summary>
    /// A float uniform between min and max; callers truncate it to a whole number (WorkableTree).
    /// </summary>
    public float Random()
    {
        return UnityEngine.Random.Range((float)min, max);
    }
}
