using UnityEngine;

/// <summary>
/// Serializable record of kingdom settings. Colors are stored as float arrays.
/// </summary>
[System.Serializable]
class KingdomData 
{
    public float dayStart;
    public float dayEnd;
    public float minKingdomExtents;
    public int startingCoins;
    public bool isDayTime;
    public bool isSafe; //Innocents can't be attacked here

    public float[] primaryColor;
    public float[] secondaryColor;
    public float[] emblemColor;
    public int emblemMidIndex; //If b next sorted emblem should be offset
    public int bannerMidIndex; //If b next sorted banner should be offset
}
