/*
 * Holds scene-wide sprites and prefabs. In Awake it builds name-to-asset dictionaries for the
 * named waves, the clips and every loaded BlenderState3. Name lookups index these dictionaries
 * directly. Reverse lookups scan them linearly through GetKeyFromValue and return null when
 * nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class Holder : MonoBehaviour
{

    [Header("Sprites")]
    public Sprite[] bannerPatterns;
    public Sprite[] bannerEmblems;

    [Header("Prefabs")]
    public Grass grassPrefab;
    /// <summary>
    /// Grass indexes this list as stage*8 + variation.
    /// </summary>
    public List<Sprite> grassSprites;
    public Character beggarPrefab;
    public Character peasantPrefab;
    public Character archerPrefab;
    public Character farmerPrefab;
    public Character workerPrefab;
    public Character knightPrefab;
    public Coin coinPrefab;
    public GameObject splashMidPrefab;
    public SpriteRenderer coinIndicator;
    public Fire firePrefab;
    public Wall[] wallPrefabs;
    public Tower[] towerPrefabs;
    public Farmland farmlandPrefab;

    [Header("Links")]
    public NamedWave[] namedWaves;
    public NamedClip[] namedClips;

    private BlenderState3[] _allBlenderStates;
    private Dictionary<string, Wave> _waves;
    private Dictionary<string, AudioClip> _clips;
    private Dictionary<string, BlenderState3> _blenderStates;

    private void Awake()
    {
        _waves = new Dictionary<string, Wave>();
        foreach (NamedWave wave in namedWaves)
        {
            // A duplicate name makes Dictionary.Add throw, so names must be unique.
            _waves.Add(wave.name, wave.wave);
        }
        _clips = new Dictionary<string, AudioClip>();
        foreach (NamedClip clip in namedClips)
        {
            _clips.Add(clip.name, clip.clip);
        }
        // FindObjectsOfTypeAll also returns assets loaded in memory, not only scene objects.
        _allBlenderStates = Resources.FindObjectsOfTypeAll<BlenderState3>();
        _blenderStates = new Dictionary<string, BlenderState3>();
        foreach (BlenderState3 state in _allBlenderStates)
        {
            _blenderStates.Add(state.name, state);
        }
    }

    public string GetWaveName(Wave wave)
    {
        return HelperFunctions.GetKeyFromValue(wave, _waves);
    }

    public Wave GetWave(string name)
    {
        // A null name gives null, while an unknown name throws KeyNotFoundException.
        return name != null ? _waves[name] : null;
    }

    public string GetClipName(AudioClip clip)
    {
        return HelperFunctions.GetKeyFromValue(clip, _clips);
    }

    public AudioClip GetClip(string name)
    {
        // An unknown name throws KeyNotFoundException.
        return _clips[name];
    }

    public string GetBlenderStateName(BlenderState3 state)
    {
        return HelperFunctions.GetKeyFromValue(state, _blenderStates);
    }

    public BlenderState3 GetBlenderState(string name)
    {
        return _blenderStates[name];
    }

}
