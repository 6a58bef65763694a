/*
 * A border point that, when paid, sends its assigned knights into kamikaze mode, but only knights
 * that have archers and stand within knightRange on the x axis. Knights are registered with
 * AddKnight, up to two, and cleared with RemoveAllKnights. The list is created in Awake, so both
 * need Awake to have run. CanPay adds checks on top of the base payable: at least one knight, a
 * spawner on the same side of the campfire, a knight in range that has archers and is not yet
 * charging, and the first knight in range. Demolish fades the sprites and destroys the object
 * shortly after.
 */
using System.Collections.Generic;
using UnityEngine;

public class PayableBorder : Payable
{
    public SpriteFX banner;

    /// <summary>
    /// Largest horizontal distance between a knight and the border for that knight to count in
    /// CanPay or be sent by Pay; only x positions are compared.
    /// </summary>
    public float knightRange;
    public float distanceFromWall = 3f;
    public float minCampfireDistance = 15f;

    List<Knight> _knights;

    public override void Awake()
    {
        base.Awake();

        _knights = new List<Knight>();
    }

    public override bool CanPay()
    {
        if (!base.CanPay()) return false;
        if (_knights.Count == 0) return false;

        if (Controllers.kingdom.ClosestSpawnerOnSameSideOfCampfire(transform, false) == null)
            return false;

        // We don't allow if all knights are in kamikaze mode
        int kamikazeCount = 0;
        foreach (var knight in _knights)
            if (knight.inKamikazeMode)
                kamikazeCount++;
        // If every registered knight is already charging, there is nobody left to send.
        if (kamikazeCount == _knights.Count)
            return false;

        // Pay sends only a knight that is not charging yet, has archers and is in range.
        var hasArchers = false;
        foreach (var knight in _knights)
            if (knight.numberOfArchers > 0 && !knight.inKamikazeMode
                && Mathf.Abs(knight.transform.position.x - this.transform.position.x) <= this.knightRange)
            {
                hasArchers = true;
                break;
            }
        if (!hasArchers)
            return false;

        // Can't pay if our knights are too far away
        if (Mathf.Abs(_knights[0].transform.position.x - this.transform.position.x) > this.knightRange)
            return false;

        return true;
    }

    public void AddKnight(Knight knight)
    {
        // A third knight is logged and ignored; it does not replace either registered knight.
        if (_knights.Count == 2)
        {
            Debug.LogWarning("Border has already 2 knights");
            return;
        }

        _knights.Add(knight);
    }

    public void RemoveAllKnights()
    {
        _knights.Clear();
    }

    public override void Pay()
    {
        // Each knight is checked with the same three tests CanPay uses, so one payment can send
        // both knights at once.
        foreach (var knight in _knights)
        {
            if (knight.inKamikazeMode) continue;
            if (Mathf.Abs(knight.transform.position.x - this.transform.position.x) > this.knightRange) continue;
            if (knight.numberOfArchers <= 0) continue;

            knight.EnterKamikazeMode();
        }
    }

    public void Demolish()
    {
        foreach (var spriteFX in _spriteFXs)
            spriteFX.FadeOut(0.3f, SpriteFX.EndAction.None);

        // The 0.4 s delay lets the 0.3 s sprite fade finish before the object goes.
        Destroy(this.gameObject, 0.4f);
    }
}
