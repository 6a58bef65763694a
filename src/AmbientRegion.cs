/*
 * Turns the main camera's x position into a 0 to 1 weight for one region kind, from how deep it
 * sits inside the GAPS rectangle, and reports it at Start and on each change.
 */
using UnityEngine;

[RequireComponent(typeof(GAPS))]
public class AmbientRegion : MonoBehaviour
{
    public AmbientController.Region region;

    public float edgeWidth = 8;
    public float edgeShrink;

    GAPS _gaps;

    float _weight;

    void Awake()
    {
        _gaps = Require.Component<GAPS>(this);
    }

    void Start()
    {
        _weight = GetWeight();
        Controllers.ambientController.SetRegionWeight(region, _weight);
    }

    float GetWeight()
    {
        float cameraX = Camera.main.transform.position.x;
        Rect bounds = _gaps.GetRegion();
        bounds.xMin += edgeShrink;
        bounds.xMax -= edgeShrink;

        if (bounds.xMin < cameraX && cameraX < bounds.xMax)
        {
            // Distance from the nearest region edge
            float d = Mathf.Min(bounds.xMax - cameraX, cameraX - bounds.xMin);
            // Ramps from 0 at the shrunk edge to 1 once edgeWidth inside: with xMin 0, xMax 100,
            // edgeWidth 8 and camera at 4, d is 4 and weight 0.5.
            return Mathf.Min(d / edgeWidth, 1);
        }
        return 0;
    }

    void Update()
    {
        float weight = GetWeight();
        if (_weight != weight)
        {
            _weight = weight;
            Controllers.ambientController.SetRegionWeight(region, _weight);
        }
    }
}
