using System;

/// <summary>
/// The achievement counters and flags as saved with a game, indexed like AchievementController's.
/// </summary>
[Serializable]
public class AchievementControllerData
{
    public int[] counters;
    public bool[] flags;
}
