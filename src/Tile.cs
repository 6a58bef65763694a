/*
 * Ground tile that reports its horizontal extent and can be switched to a no-ground state. That
 * state swaps in a fixed sprite and pushes the tile back in depth, where normally the sprite is
 * randomized. Only noGround is saved, through TileData. The scatter and building flags are
 * serialized settings this class does not read itself.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
internal class TileData
{
	public bool noGround;
}


public class Tile : MonoBehaviour, IPersistent
{
	private const float NoGroundZ = 1.5f;
	
	[Header("Ground Settings")]
	public Sprite noGroundSprite;
	public bool noGround;
	
	[Header("Scattered Objects")]
	public bool scatterTree;
	public bool scatterTreeBG;

	public bool scatterShrub;
	public bool scatterShrubBig;
	public bool scatterShrubBigBG;
	public bool scatterShrubBirds;
	public bool scatterMoss;
	public bool scatterWaterReed;
	public bool scatterRoots;
	
	public bool scatterFireflies;
	
	[Header("Buildings")]
	public bool scatterWall0;
	public bool scatterFarmhouse0;
	/// <summary>
	/// Values serialized under the name scatterTower0B are loaded into this field.
	/// </summary>
	[FormerlySerializedAs("scatterTower0B")]
	public bool scatterTower0;
	
	[Header("Environment")]
	public bool scatterHill;
	public bool scatterRocks;
	public bool scatterTreeCurtain;
	public bool scatterLightBeamBG;
	public bool scatterBackdropNear = true;
	public bool scatterBackdropFar = true;
	
	public float GetLeft()
	{
		// The left edge uses localPosition, so it is in parent space, while the width comes from
		// the renderer's world-space bounds.
		return transform.localPosition.x;
	}

	public float GetRight()
	{
		return GetLeft() + GetWidth();
	}

	public float GetWidth()
	{
		return GetComponent<SpriteRenderer>().bounds.size.x;
	}
    
	void Start()
	{
		// ApplyData only sets the flag. The sprite and depth follow from ApplyNoGround, which runs
		// only here in Start.
		ApplyNoGround();
	}

	void ApplyNoGround()
	{
		Vector3 position = transform.position;
		
		if (noGround)
		{
			GetComponent<RandomizeSprite>().enabled = false;
			GetComponent<SpriteRenderer>().sprite = noGroundSprite;
			// Moves the tile behind z 0 so other ground draws in front of it; a normal tile goes
			// back to z 0.
			position.z = NoGroundZ;
		}
		else
		{
			GetComponent<RandomizeSprite>().enabled = true;
			GetComponent<RandomizeSprite>().Randomize();
			position.z = 0;
		}

		transform.position = position;
	}

	public void ApplyData(object data)
	{
		TileData typedData = (TileData) data;
		noGround = typedData.noGround;
	}

	public object RetrieveData(object instance = null)
	{
		return new TileData()
		{
			noGround = noGround
		};
	}

	public void Consolidate(string uniqueID)
	{
	}
}
