/*
 * Replaces this object with an instance of nextPrefab when paid, then raises OnPayableUpgraded
 * with the new object and destroys itself. The new object takes this one's parent, local x and y,
 * and scale, and keeps its prefab's own z. CanPay requires a next prefab, the inherited
 * _hasStarted flag, an expired cooldown unless the static disableCooldown is set, stone tech when
 * required, and no NotBuildable collider half a unit above the position. The started flag and
 * remaining cooldown are saved and restored through IPersistent.
 */
using UnityEngine;

[System.Serializable]
internal class PayableUpgradeData
{
    /// <summary>
    /// Copied to and from the inherited _hasStarted flag.
    /// </summary>
    public bool hasStarted;
    /// <summary>
    /// Seconds left before the upgrade can be paid, counted down in Update.
    /// </summary>
    public float cooldown;
}

public class PayableUpgrade : Payable, IPersistent
{
    public delegate void PayableUpgradeEvent(GameObject newObject);
    public static bool disableCooldown = false;

    public event PayableUpgradeEvent OnPayableUpgraded;
    public GameObject nextPrefab;
    public bool requiresStoneTech;
    public float cooldown;
    public bool onlyInBuildableRegion = true;
    
    public override bool CanPay()
    {
		if (nextPrefab == null) return false;
        if (!_hasStarted) return false;
        if (cooldown > 0 && !disableCooldown) return false;
		if (!base.CanPay()) return false;
        if (requiresStoneTech && !Controllers.techUpgrades.stoneBuilding) return false;
        if (onlyInBuildableRegion)
        {
            var overlap = Physics2D.OverlapPoint((Vector2)transform.position + new Vector2(0, 0.5f), LayerMask.GetMask(Layers.NotBuildable));
            if (overlap != null) return false;
        }
		return true;
    }

    void Update()
    {
        // Counting stops once the value reaches zero or below, so it may end slightly negative,
        // which CanPay treats as expired.
        if (cooldown > 0)
            cooldown -= Time.deltaTime;
    }

	public override void Pay()
	{
		Upgrade();

        // Tutorial action - finished building wall
        if (gameObject.tag == "WallFoundation")
            Controllers.tutorialController.CompleteStep(TutorialController.Step.BuildWall, true);
	}

    public GameObject Upgrade()
    {
        GameObject upgraded = Instantiate(nextPrefab);

        // Only the z of the new object comes from its prefab; x and y come from this object's
        // local position.
        float zPos = upgraded.transform.position.z;
        upgraded.transform.parent = this.transform.parent;
        upgraded.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, zPos);
        upgraded.transform.localScale = this.transform.localScale;

        if (OnPayableUpgraded != null)
            OnPayableUpgraded(upgraded);

        // Deselected before this object is destroyed; callers of Upgrade get the new object back.
        Deselect();
        Destroy(this.gameObject);

        return upgraded;
    }

	public void ApplyData(object data)
	{
		var payableUpgradeData = data as PayableUpgradeData;
        _hasStarted = payableUpgradeData.hasStarted;
        cooldown = payableUpgradeData.cooldown;
	}

	public object RetrieveData(object instance = null)
	{
        return new PayableUpgradeData()
        {
            hasStarted = _hasStarted,
            cooldown = cooldown
        };
	}

	public void Consolidate(string uniqueID)
	{
	}
}
