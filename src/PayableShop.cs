/*
 * A shop that, when paid, spawns one item from a prefab into the first empty display slot, up to
 * maxItems. It registers with the kingdom in Start and unregisters in OnDestroy. The slot array is
 * sized in Awake. GetItemCount both counts the items on display and frees slots whose item was
 * picked up, so CanPay and saving see the current slots. Through IPersistent it saves only the
 * item count and rebuilds that many items on load without blinking. Replenish fills the free slots
 * one item every 0.2 seconds.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
internal class PayableShopData
{
    /// <summary>
    /// Number of items on display when the game was saved.
    /// </summary>
    public int items;
}

public class PayableShop : Payable, IPersistent
{
    public Droppable itemPrefab;
    public float itemSpacing = 0.2f;
    public Vector2 itemPlacement;
    public int maxItems;
    public AudioEmitter itemBoughtSound;

    Droppable[] _items;
    Payable _payableObject;

    public override void Awake()
    {
        base.Awake();
        _items = new Droppable[maxItems];
    }

    public override void Start()
    {
        base.Start();
        Controllers.kingdom.AddShop(this);
    }

    public int GetItemCount()
    {
        int count = 0;
        for (int i = 0; i < _items.Length; i++)
        {
            if (_items[i] != null)
            {
                // Forgetting a picked-up item here is what frees its slot for AddItem.
                if (_items[i].pickedUp)
                    _items[i] = null;
                else
                    count++;
            }
        }

        return count;
    }

    public override bool CanPay()
    {
        if (!base.CanPay())
            return false;

        return GetItemCount() < maxItems;
    }

    void AddItem(Droppable item)
    {
        for (int i = 0; i < _items.Length; i++)
            if (_items[i] == null)
            {
                _items[i] = item;
                var placement = (Vector3)itemPlacement;
                // Each slot moves the item further right by itemSpacing; with 0.2 spacing, slot 2
                // sits 0.4 units right of itemPlacement. The z is also lowered by 0.01.
                placement.x += i * itemSpacing;
                placement.z -= 0.01f;
                item.transform.position = transform.position + placement;
                return;
            }
    }

    public override void Pay()
    {
        AddItem(CreateItem());
        itemBoughtSound.Play(transform.position, 0);

        // Tutorial action - bought an item
        if (gameObject.tag == "ShopBow")
            Controllers.tutorialController.CompleteStep(TutorialController.Step.BuyBow, true);
        else if (gameObject.tag == "ShopHammer")
            Controllers.tutorialController.CompleteStep(TutorialController.Step.BuyHammer, true);
    }

    Droppable CreateItem(bool blink = true)
    {
        Droppable item = Instantiate(itemPrefab);
        item.transform.parent = transform.parent;
        item.dropper = gameObject;
        // Kinematic, so physics does not move the item from the spot AddItem gives it.
        item.GetComponent<Rigidbody2D>().isKinematic = true;

        if (blink)
            item.GetComponent<SpriteFX>().BlinkOverlay();
            
        return item;
    }

    public void Replenish()
    {
        StartCoroutine(ReplenishInternal());
    }

    IEnumerator ReplenishInternal()
    {
        // The count is checked again on every pass, so items picked up during the refill are
        // replaced too.
        while (GetItemCount() < maxItems)
        {
            AddItem(CreateItem());
            itemBoughtSound.Play(transform.position, 0);
            yield return new WaitForSeconds(0.2f);
        }
    }

    public override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        Gizmos.color = Color.black;

        // The gizmo spans from the first slot to the last; with maxItems 4 and spacing 0.2 it is
        // 0.6 wide, and adding half the size centres it over that span.
        Vector3 size = new Vector3(itemSpacing * (maxItems - 1), 0, 0);
        Vector3 position = transform.position + (Vector3)itemPlacement + size / 2;
        Gizmos.DrawWireCube(position, size);
    }

	public void ApplyData(object data)
	{
        var shopData = data as PayableShopData;
        // Each restored item goes through AddItem, so items fill the slots from the first empty
        // one.
        for (int i = 0; i < shopData.items; i++)
            AddItem(CreateItem(false));
	}

	public object RetrieveData(object instance = null)
	{
        return new PayableShopData() { items = GetItemCount() };
	}

	public void Consolidate(string uniqueID)
	{
	}

    public override void OnDestroy()
    {
        Controllers.kingdom.RemoveShop(this);
        base.OnDestroy();
    }
}
