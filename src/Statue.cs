using UnityEngine;

/// <summary>
/// A statue of a deity; once placed it charges that deity's blessing for the kingdom.
/// </summary>
public class Statue : MonoBehaviour
{
    /// <summary>
    /// TechUpgrades indexes its charges by these values, so they run from 0 with no gaps.
    /// </summary>
    public enum Deity { Archer, Worker }

    public Deity deity;

    void Start()
    {
        Controllers.techUpgrades.SetCharged(deity, true);
    }
}
