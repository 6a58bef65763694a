using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Maps camera regions, wind and rain onto ambient mixer snapshots and volumes.
/// </summary>
public class AmbientController : Controller
{
    public enum Region { Default, Forest, Castle };

    public AudioMixer ambientMixer;
    [EnumDict(typeof(Region))]
    public AudioMixerSnapshot[] snapshots;

    public BlenderState3 forestState;

    public AudioSource[] ambientEmitters;

    float[] _weights;
    bool[] _reported;
    bool _weightUpdated = false;

    BlenderStateFader _forestFader;

    public override void Init()
    {
        // Initialize region weights
        _weights = new float[System.Enum.GetNames(typeof(Region)).Length];
        _reported = new bool[_weights.Length];

        _forestFader = Controllers.blender.AddState(forestState, 0, 1, 1);

        foreach (AudioSource emitter in ambientEmitters)
        {
            // Each emitter is instantiated as a copy at the origin under the object tagged
            // AmbientEmitters.
            AudioSource emitterInstance = Object.Instantiate(emitter);
            emitterInstance.transform.SetParent(Require.UniqueGameObjectWithTag("AmbientEmitters").transform);
            emitterInstance.transform.position = Vector3.zero;
        }
    }

    public void SetRegionWeight(Region region, float weight)
    {
        // Keeps the largest weight reported since the last LateUpdate, so overlapping regions of
        // the same kind do not override each other; a kind not reported since keeps its weight.
        _weights[(int) region] = _reported[(int) region] ? Mathf.Max(_weights[(int) region], weight) : weight;
        _reported[(int) region] = true;
        _weightUpdated = true;
    }

    void LateUpdate()
    {
        // Apply Wind
        float windAmount = 1f - 0.5f * (1 - Mathf.Abs(Controllers.windController.WindSpeedCapped()));
        // Linear amount to decibels; the 0.0001 floor keeps Log10 finite (about -80 dB at zero).
        // Example: 0.5 gives about -6 dB.
        float volume = 20 * Mathf.Log10(windAmount + 0.0001f);
        ambientMixer.SetFloat("WindVol", volume);
        ambientMixer.SetFloat("ForestWindVol", volume);

        // Apply Rain
        float rainAmount = Controllers.blender.state.rain.value;
        volume = 20 * Mathf.Log10(rainAmount + 0.0001f);
        ambientMixer.SetFloat("RainVol", volume);

        // Change mixer snapshot if needed
        if (_weightUpdated)
        {
            // Default takes the remainder so the three snapshot weights add up to 1.
            _weights[(int) Region.Default] = 1 - _weights[(int) Region.Forest] - _weights[(int) Region.Castle];
            // A transition time of 0 applies the blend at once.
            ambientMixer.TransitionToSnapshots(snapshots, _weights, 0);
            _forestFader.weight = _weights[(int) Region.Forest];
            // Regions report only on change, so Forest and Castle keep their weights until the
            // next report of their kind, from which they build up again.
            _reported[(int) Region.Forest] = _reported[(int) Region.Castle] = false;
            _weightUpdated = false;
        }
    }
}
