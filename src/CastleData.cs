using System;

/// <summary>
/// Saved state of the castle: the four shield stands and the camp chest.
/// </summary>
[Serializable]
class CastleData
{
    public ShieldIndicator.Status shieldLeft0;
    public ShieldIndicator.Status shieldLeft1;
    public ShieldIndicator.Status shieldRight0;
    public ShieldIndicator.Status shieldRight1;
    public bool chestEmpty;
    public int chestCoins;
}
