/*
 * Keeps a left row and a right row of farmland beside the farmhouse. Each row is a chain that runs
 * from a seed field through child links. CheckSeeds periodically creates or finds a seed wherever
 * one is missing and links it with direction -1 or 1, and further fields are added by Farmland
 * itself. When the building is upgraded, both chains are handed to the replacement. For saving,
 * each row's IDs are stored in order from the seed outward, and Consolidate rebuilds and relinks
 * the chains from what ApplyData stored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
class FarmhouseData
{
    /// <summary>
    /// Ordered from the seed outward, which is the order RebuildFarmlands expects.
    /// </summary>
    public List<string> leftFarmlandsIDs;
    public List<string> rightFarmlandsIDs;

    public FarmhouseData()
    {
        leftFarmlandsIDs = new List<string>();
        rightFarmlandsIDs = new List<string>();
    }
}

public class Farmhouse : MonoBehaviour, IPersistent
{	
    public float updateInterval;

    /// <summary>
    /// Read by Farmland.ReceiveFarming to cap how many fields one row may grow to.
    /// </summary>
    public int maxFarmlandsPerSide;

    /// <summary>
    /// Heads of the two chains; these become null again in Unity checks once the field is
    /// destroyed.
    /// </summary>
    private Farmland _leftSeed;
    private Farmland _rightSeed;

    // prefab to use when building farmlands
    public Farmland farmlandPrefab;
    
    // length between first farm and the farmhouse.
    public float leftSeedOffset;
    public float rightSeedOffset;
    
    private PayableUpgrade _upgrade;

    public int level;

    public GameObject wheel;

    #region IPersistent

    FarmhouseData _data;

    #endregion

	// Use this for initialization
    void Awake()
    {
        _upgrade = GetComponent<PayableUpgrade>();

        if (_upgrade != null)
            _upgrade.OnPayableUpgraded += HandleOnPayableUpgraded;
    }

    void Update()
    {
        if (wheel != null)
            wheel.transform.Rotate(0, 0, 40.0f * Time.deltaTime);
    }

    /// <summary>
    /// Passes the rows to the farmhouse that replaces this one after an upgrade.
    /// </summary>
    void HandleOnPayableUpgraded(GameObject newObject)
    {
        Farmhouse farmhouse = Require.Component<Farmhouse>(newObject);

        farmhouse._leftSeed = _leftSeed;

        farmhouse._rightSeed = _rightSeed;

        if (_leftSeed != null)
        {
            // Unlink first, because Link refuses a field that is still owned by a different
            // farmhouse; both calls cascade down the chain.
            _leftSeed.Unlink();

            _leftSeed.Link(farmhouse, -1);
        }

        if (_rightSeed != null)
        {
            _rightSeed.Unlink();

            _rightSeed.Link(farmhouse, 1);
        }
    }

	void Start () 
	{
        StartCoroutine(CheckSeeds());
	}
	
    IEnumerator CheckSeeds()
    {
        while (true)
        {
            // A missing or destroyed seed is retried every updateInterval.
            if (_leftSeed == null)
            {
                // CreateOrFindExisting may return null when the spot is blocked by something that
                // is not farmland, and in that case the next cycle retries.
                _leftSeed = Farmland.CreateOrFindExisting(new Vector2(transform.position.x + leftSeedOffset, 0));

                if (_leftSeed != null)
                {
                    _leftSeed.Link(this, -1);
                }
            }

            if (_rightSeed == null)
            {
                _rightSeed = Farmland.CreateOrFindExisting(new Vector2(transform.position.x + rightSeedOffset, 0));

                if (_rightSeed != null)
                {
                    _rightSeed.Link(this, 1);
                }
            }

            yield return new WaitForSeconds(updateInterval);
        }
    }

    #region IPersistent implementation

    public void ApplyData(object data)
    {
        _data = (FarmhouseData)data;
    }

    public object RetrieveData(object instance = null)
    {
        FarmhouseData data = new FarmhouseData();

        // Walks the child links, so only fields that are still reachable from the seed get saved.
        for (Farmland farmland = _leftSeed; farmland != null; farmland = farmland.child)
        {
            data.leftFarmlandsIDs.Add(farmland.GetComponent<Persistent>().uniqueID);
        }

        for (Farmland farmland = _rightSeed; farmland != null; farmland = farmland.child)
        {
            data.rightFarmlandsIDs.Add(farmland.GetComponent<Persistent>().uniqueID);
        }

        return data;
    }

    /// <summary>
    /// Needs ApplyData to have run first, because _data is set only there.
    /// </summary>
    public void Consolidate(string uniqueID)
    {
        _leftSeed = RebuildFarmlands(_data.leftFarmlandsIDs);

        // Link cascades, which restores farmhouse, direction and distance for every field in the
        // row.
        if (_leftSeed != null)
            _leftSeed.Link(this, -1);

        _rightSeed = RebuildFarmlands(_data.rightFarmlandsIDs);

        if (_rightSeed != null)
            _rightSeed.Link(this, 1);
    }

    /// <summary>
    /// Rebuilds one row's child links from saved IDs; for example, IDs A, B, C give A.child = B and
    /// B.child = C and return A. An empty list returns null.
    /// </summary>
    private Farmland RebuildFarmlands(List<string> data)
    {
        Farmland firstInRow = null;
        Farmland lastInRow = null;
        
        // Load all farmlands of the same direction and assemble them in a queue.
        for (int i = 0; i < data.Count; i++)
        {
            if (i == 0)
            {
                lastInRow = Controllers.persistentController.GetGameObject(data[i]).GetComponent<Farmland>();
                firstInRow = lastInRow;
            }
            else
            {
                // Sets the previous field's child and advances lastInRow in a single step.
                lastInRow = lastInRow.child = Controllers.persistentController.GetGameObject(data[i]).GetComponent<Farmland>();
            }
        }

        return firstInRow;
    }

    #endregion

    void OnDestroy()
    {
        if (_upgrade != null)
            _upgrade.OnPayableUpgraded -= HandleOnPayableUpgraded;
    }
}
