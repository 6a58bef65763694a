/*
 * Feeds a sprite's wind shader each frame while visible, writing a horizontal offset and a fixture
 * height into the material's _WindParams vector. Start fixes the wind sample point and disables
 * the component, so Update runs only between OnBecameVisible and OnBecameInvisible.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class AffectedByWind : MonoBehaviour
{
    private const float StepIncrement = 2f * Dejiggler.pixelsPerUnit;

    /// <summary>
    /// Largest horizontal offset in world units: 3 * 8 / 128 = 0.1875, scaled by the capped wind
    /// speed.
    /// </summary>
    public float maxOffset = 3f * 8f / 128f;

    private SpriteRenderer _spriteRenderer;

    public float fixtureY;

    public bool stepped;

    public float samplePositionOffset;

    private float _fixture;

    private Vector3 _windPosition;

    private Vector4 _windParams;

    private void Awake()
    {
        _spriteRenderer = Require.Component<SpriteRenderer>(this);
        _windParams = new Vector4();
    }
    
    private void Start()
    {
        // Sampled once, so wind is read from this point even if the object moves later.
        _windPosition = transform.position + new Vector3(samplePositionOffset * transform.lossyScale.x, 0f);
        enabled = false;
    }

    private void OnBecameInvisible()
    {
        enabled = false;
    }

    private void OnBecameVisible()
    {
        enabled = true;
    }

	private void Update()
	{
	    _windParams.y = fixtureY + transform.position.y;
        _windParams.x = maxOffset * Controllers.windController.WindSpeedCapped(_windPosition);
	    if (stepped)
	    {
	        // Rounds the offset to the nearest multiple of 1 / StepIncrement, so the sprite shifts
	        // in steps.
	        _windParams.x = Mathf.Round(_windParams.x * StepIncrement) / StepIncrement;
	    }
        _spriteRenderer.material.SetVector("_WindParams", _windParams);
	}

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        var pos = transform.position;
        pos.y += fixtureY;
        Gizmos.DrawWireCube(pos, new Vector3(GetComponent<SpriteRenderer>().bounds.extents.x * 2f, 0f, 0f));
    }
}
