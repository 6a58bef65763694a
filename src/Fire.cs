/*
 * Drives a fire's flame visual, its flickering light and its spread to nearby flammable objects.
 * Setting size picks the closest flame prefab and derives strength from it. StartFire runs
 * SlowUpdate every 0.15 s to push wind to the flames, to set light intensity, range and depth, and
 * to ignite Flammable objects in range. StopFire halts that loop, disables the light and stops the
 * flames. Night-only fires follow the kingdom's day events, switching after a random delay, and
 * DelayLight ramps the light up after each start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fire : MonoBehaviour 
{
    // How much the movement of for example a farmer affects the wind around it.
    const float MoveWindMultiplier = 0.2f;

    // how fast the fire flickers
    const float FlickerInterval = 0.15f;

    // how much a fire is delayed in turning on/off during day/night transition.
    const float FireNightDelay = 5.0f;


    public bool burnsAtNightOnly;

    #region Flame
    public List<Flame> flamePrefabs;
    public AnimationCurve sizeToStrengthCurve;
    
    [Range(0.0f, 1.0f)]
    public float strength;
    
    public AnimationCurve intensityCurve;
    public AnimationCurve rangeCurve;
    public AnimationCurve zCurve;
    public AnimationCurve ambientIntensity;
    #endregion


    Light _light;

    Coroutine _coroutine;

    /// <summary>
    /// A random walk that is damped each tick, making the light flicker.
    /// </summary>
    float _intensityBonus;

    /// <summary>
    /// Ramped from 0 to 1 by DelayLight after every StartFire.
    /// </summary>
    float _lightIntensityMultiplier;
  
    List<Flame> _flames;

    Rigidbody2D _parentRigidbody;

    public bool autoStart = true;

    #region heat
    [Range(0.0f, 3.0f)]
    public float heat = 2;
    #endregion


    #region size
    public Vector2 size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;

            // For example, size (3, 4) evaluates the curve at a magnitude of 5; the flame prefab
            // is then replaced.
            strength = sizeToStrengthCurve.Evaluate(_size.magnitude);

            CreateFlames();
        }
    }
    Vector2 _size;
    #endregion

    void Awake()
    {
        _light = Require.ComponentInChildren<Light>(this);
        
        _flames = new List<Flame>();
    }

    void HandleOnDayStart()
    {
        // A random 0 to 5 s delay staggers the fires so they do not all switch at the same moment.
        Invoke("StopFire", Random.Range(0.0f, FireNightDelay));
    }

    void HandleOnDayEnd()
    {
        Invoke("StartFire", Random.Range(0.0f, FireNightDelay));
    }

    // Use this for initialization
    void Start()
    {
        _parentRigidbody = GetComponentInParent<Rigidbody2D>();

        if (burnsAtNightOnly)
        {
            Kingdom.OnDayStart += HandleOnDayStart;

            Kingdom.OnDayEnd += HandleOnDayEnd;
        }

        // OnEnable runs before Start and has already started the fire, so this branch is what
        // stops it again when autoStart is false or it is daytime.
        if (autoStart && (!burnsAtNightOnly || !Controllers.kingdom.isDaytime))
            StartFire();
        else
            StopFire();
    }

    void OnDestroy()
    {
        if (burnsAtNightOnly)
        {
            Kingdom.OnDayStart -= HandleOnDayStart;
            
            Kingdom.OnDayEnd -= HandleOnDayEnd;
        }
    }

    void OnEnable()
    {
        if (!burnsAtNightOnly || !Controllers.kingdom.isDaytime)
            StartFire();
    }

    void OnDisable()
    {
        StopFire();
    }

    public void StartFire()
    {
        // Only one SlowUpdate loop runs at a time, but each call starts a new DelayLight.
        if (_coroutine == null)
        {
            _coroutine = StartCoroutine(SlowUpdate());
        }

        foreach (Flame f in _flames)
        {
            f.StartFlame();
        }

        // Zeroing both lets DelayLight fade the light in instead of popping it on.
        _light.intensity = 0;
        
        _lightIntensityMultiplier = 0;
        
        _light.enabled = true;

        StartCoroutine(DelayLight());
    }

    public void StopFire()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        _light.enabled = false;

        foreach(Flame f in _flames)
        {
            f.StopFlame();
        }
    }

    // starts light intensity from zero. Gives the effect that the fire grows a bit, for example in a forge.
    IEnumerator DelayLight()
    {
        float elapsed = 0;

        while (elapsed <= 2.0f)
        {
            elapsed += Time.deltaTime;

            // Stays 0 for the first second, then rises linearly; at 1.5 s it is 0.5.
            _lightIntensityMultiplier = Mathf.Max(0, elapsed - 1.0f);

            yield return null;
        }

        _lightIntensityMultiplier = 1.0f;
    }

    void CreateFlames()
    {
        // remove existing flames
        DestroyFlames();

        Flame closest = null;

        float lowestDistance = float.PositiveInfinity;

        // find best candidate
        foreach (Flame f in flamePrefabs)
        {
            // Nearest prefab by squared size difference; flamePrefabs needs at least one entry.
            float distance = (f.size - size).sqrMagnitude;

            if (distance < lowestDistance)
            {
                closest = f;
                lowestDistance = distance;
            }
        }

        // spawn a flame with no energy.
        Flame flame = Instantiate(closest);
        flame.transform.parent = transform;
        flame.transform.localPosition = Vector3.zero;

        // New flames start stopped until StartFire runs.
        flame.StopFlame();

        _flames.Add(flame);
    }
    
    void DestroyFlames()
    {
        foreach(Flame f in _flames)
        {
            Destroy(f.gameObject);
        }
        
        _flames.Clear();
    }

    IEnumerator SlowUpdate()
    {
        while (true)
        {
            foreach (Flame f in _flames)
            {
                // wind takes wind speed and subtracts my own horisontal speed to give air movement in relevant direction.
                float wind = Controllers.windController.WindSpeed(transform.position);

                if (_parentRigidbody != null)
                {
                    // For example, wind 1 with a parent velocity.x of 2 gives 1 - 0.4 = 0.6.
                    wind -= MoveWindMultiplier * _parentRigidbody.velocity.x;
                }

                f.wind = wind;
            }
            
            // tweak
            _intensityBonus += Random.Range(-0.3f, 0.3f);
            // Damping bounds the bonus: with steps of at most 0.3, |bonus| stays at or below 1.2,
            // because B = (B + 0.3) * 0.8.
            _intensityBonus *= 0.8f;
            float intensity = intensityCurve.Evaluate(strength) + _intensityBonus;

            // Scales the light by how bright the ambient colour is.
            intensity *= ambientIntensity.Evaluate(Controllers.blender.state.ambientColor.value.grayscale);

            intensity *= _lightIntensityMultiplier;

            _light.intensity = intensity; 
            _light.transform.localPosition = new Vector3(0, 0, zCurve.Evaluate(strength));
            _light.range = rangeCurve.Evaluate(strength);

            Spread();

            yield return new WaitForSeconds(FlickerInterval);
        }
    }
    
    void Spread()
    {
        // Box centred on the fire and 1.5 times its size; for example, size (2, 1) covers 3 by
        // 1.5.
        Vector2 pointA = (Vector2) transform.position - size * 0.75f;
        Vector2 pointB = (Vector2) transform.position + size * 0.75f;

        Collider2D[] colliders = Physics2D.OverlapAreaAll(pointA, pointB, LayerMask.GetMask(Layers.Flammable));
        
        foreach(Collider2D c in colliders)
        {
            Flammable flammable = c.GetComponentInParent<Flammable>();

            // Ignites only objects that are not yet burning and whose ignition threshold this
            // fire's heat reaches.
            if (flammable != null && !flammable.burning && heat >= flammable.minIgnitionHeat)
            {
                flammable.StartFire(this);
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Editor-only outline of the fire's size.
        Gizmos.DrawWireCube(transform.position, size);
    }
}
