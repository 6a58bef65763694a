/*
 * Tracks a charged flag for each deity and a stone-building unlock. Only stoneBuilding goes
 * through save storage; Init recreates the charged flags all false.
 */
using System;

[Serializable]
internal class TechUpgradesData
{
    public bool stoneBuilding;
}

public class TechUpgrades : Controller
{
    public override void Init()
    {
        // One slot per Statue.Deity value, indexed by casting the enum. Init must run before
        // SetCharged or GetCharged.
        _charged = new bool[Enum.GetValues(typeof(Statue.Deity)).Length];
    }

    public override void OnLevelLoaded(Storage storage = null)
    {
        // Without storage, the current stoneBuilding value is kept.
        if (storage != null)
        {
            TechUpgradesData data = (TechUpgradesData) storage.techUpgradesData;
            stoneBuilding = data.stoneBuilding;
        }
    }

    public override void OnLevelSaved(Storage storage)
    {
        TechUpgradesData data = new TechUpgradesData();
        data.stoneBuilding = stoneBuilding;
        storage.techUpgradesData = data;
    }

    public void SetCharged(Statue.Deity deity, bool value)
    {
        _charged[(int) deity] = value;

        // Listeners are told only when a statue becomes charged, not when it is cleared.
        if (value && OnStatueCharged != null)
        {
            OnStatueCharged.Invoke(this);
        }
    }

    public bool GetCharged(Statue.Deity deity)
    {
        return _charged[(int) deity];
    }
    
    
    public delegate void TechEvent(TechUpgrades techController);
    public event TechEvent OnStatueCharged;

    public bool stoneBuilding;

    private bool[] _charged;
}
