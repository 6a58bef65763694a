/*
 * Grass patches form a row linked both ways through leftPatch and rightPatch. On each timed tick a
 * patch fills its missing neighbours and grows one stage, capped at one above its shorter
 * neighbour and at MaxStage. A fully grown patch asks the grass controller whether tall grass may
 * appear, and the tall grass is removed once the stage drops below MaxStage. A static event
 * reports each spawn and an instance event reports each removal. Seed patches expand and grow
 * recursively at start.
 */
using UnityEngine;
using System.Collections;

public class Grass : MonoBehaviour
{
	public const int MaxStage = 7;
    public delegate void GrassEvent(Grass grass);
    public static event GrassEvent OnTallGrassSpawned;
    public event GrassEvent OnTallGrassRemoved;

    public GameObject tallGrassPrefab;

    public float spacing = 0.5f;
	public float updateInterval;
	public bool quickExpansionSeed;

	private SpriteRenderer _spriteRenderer;
	private int _variation;
	private int _stage;
	private Collider2D[] _areaColliders;
    private GameObject _tallGrass;

	public int stage
	{
		get { return _stage; }
		set
		{
			if (_tallGrass != null && value < MaxStage)
			{
				RemoveTallGrass();
			}
			_stage = value;
			// Sprites are grouped 8 per stage. Stage 2 with variation 5 uses index 21, so stages 0
			// to 7 need 64 sprites.
			_spriteRenderer.sprite = Controllers.holder.grassSprites[_stage * 8 + _variation];
		}
	}
	public Grass leftPatch { get; set; }
	public Grass rightPatch { get; set; }

	void Awake()
	{
		_spriteRenderer = Require.Component<SpriteRenderer>(this);
		_variation = Random.Range(0, 8); // 0-7 since each stage has 8 variations
		// Assigning through the property also sets the first sprite, so _variation must already be
		// chosen.
		stage = 0;
	}

	private void Start()
	{
		if (quickExpansionSeed)
		{
			Expand(true);
			UpdateHeight(1, true);
		}

		StartCoroutine(GrassUpdate());
	}

	private IEnumerator GrassUpdate()
	{
		// A random first delay staggers the patches so they don't all update on the same frame.
		yield return new WaitForSeconds(UnityEngine.Random.value * updateInterval);

		while (true)
		{
			Expand(false);
			UpdateHeight(1);
			if (stage == MaxStage && Controllers.grassController.CanSpawnTallGrass(this))
            {
				SpawnTallGrass();
			}
			yield return new WaitForSeconds(updateInterval);
		}
	}

	private void UpdateHeight(int delta, bool recursive = false)
	{
		int leftHeight = leftPatch != null ? leftPatch.stage : 0;
		int rightHeight = rightPatch != null ? rightPatch.stage : 0;
		// A missing neighbour counts as 0, so edge patches cap at 1. With neighbours at 3 and 5
		// the cap is 4.
		int neighbourHeight = Mathf.Min(leftHeight, rightHeight) + 1;
		neighbourHeight = Mathf.Min(neighbourHeight, MaxStage);

		int newHeight = Mathf.Min(neighbourHeight, stage + delta);
		if (stage != newHeight)
		{
			stage = newHeight;
			// Recursion only follows a change, so it stops where heights settle.
			if (recursive)
			{
				if (leftPatch != null)
				{
					leftPatch.UpdateHeight(delta, true);
				}
				if (rightPatch != null)
				{
					rightPatch.UpdateHeight(delta, true);
				}
			}
		}
	}

	private void SpawnTallGrass()
	{
		_tallGrass = Instantiate(tallGrassPrefab);
		_tallGrass.transform.parent = Controllers.kingdom.gameLayer;
		// Places tall grass on the game layer at this patch's x, keeping the prefab's own z.
		_tallGrass.transform.localPosition = new Vector3(transform.localPosition.x, 0.88f, _tallGrass.transform.localPosition.z);
		if (OnTallGrassSpawned != null)
		{
			OnTallGrassSpawned(this);
		}
	}
    
	private void RemoveTallGrass()
	{
		Destroy(_tallGrass);
		_tallGrass = null;
		if (OnTallGrassRemoved != null)
		{
			OnTallGrassRemoved(this);
		}
	}

	private void Expand(bool recursive)
	{
		if (leftPatch == null)
		{
			CreateGrassPatch(true);
			if (leftPatch != null && recursive)
			{
				leftPatch.Expand(true);
			}
		}
		if (rightPatch == null)
		{
			CreateGrassPatch(false);
			if (rightPatch != null && recursive)
			{
				rightPatch.Expand(true);
			}
		}
	}
	
	private void CreateGrassPatch(bool onTheLeft)
	{
		if (onTheLeft && leftPatch != null || !onTheLeft && rightPatch != null)
			return;

		float offset = onTheLeft ? -spacing : spacing;
		// Probes from a quarter to three quarters of a spacing step, 1 unit high. With spacing 0.5
		// on the left, that is x-0.375 to x-0.125.
		Vector2 p0 = new Vector2(transform.localPosition.x + offset + spacing * 0.25f, transform.localPosition.y);
        Vector2 p1 = p0 + new Vector2(spacing * 0.5f, 1);
        var collider = Physics2D.OverlapArea(p0, p1, LayerMask.GetMask(Layers.NotGrassable));
        Grass grass;

        if (collider == null)
        {
            grass = Instantiate(Controllers.holder.grassPrefab);
            grass.transform.parent = transform.parent;
            grass.transform.localPosition = new Vector3(transform.localPosition.x + offset, transform.localPosition.y, transform.localPosition.z);
            grass.quickExpansionSeed = false;
        } else
        {
            // If the collider's parent has no Grass, the result is null and no link is made.
            grass = collider.transform.parent.GetComponent<Grass>();
        }

        if (grass != null)
        {
            if (onTheLeft)
            {
                grass.rightPatch = this;
                leftPatch = grass;
            }
            else
            {
                grass.leftPatch = this;
                rightPatch = grass;
            }
        }
    }

	/// <summary>
	/// Unlinks this patch and re-clamps each neighbour with delta 0. Since the missing side now
	/// counts as 0, neighbours can only shrink, here to at most 1.
	/// </summary>
	void OnDestroy()
	{
		if (leftPatch != null)
		{
			leftPatch.rightPatch = null;
			leftPatch.UpdateHeight(0, false);
		}

		if (rightPatch != null)
		{
			rightPatch.leftPatch = null;
			rightPatch.UpdateHeight(0, false);
		}

		if (_tallGrass != null)
		{
			RemoveTallGrass();
		}
	}
}
