using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blends the pushed lighting and weather presets into state, recomputed every frame. Presets lie in
/// push order; for each channel the value starts clear (black, 0) and every preset that sets the
/// channel moves it toward its own value by its weight, so later presets blend over earlier ones.
/// Held presets (their pusher drives the weight, as AmbientController does with the forest) lie
/// above every faded one. A faded preset that has reached full weight hides the faded presets
/// beneath it whose channels it all sets, and those are dropped.
/// </summary>
public class Blender : Controller
{
    readonly List<BlenderStateFader> _faders = new List<BlenderStateFader>();
    BlenderState3 _state;

    public BlenderState3 state { get { return _state; } }

    public override void Init()
    {
        _state = ScriptableObject.CreateInstance<BlenderState3>();
        _state.name = "Blended";
    }

    /// <summary>
    /// Fades the preset's weight from fromWeight to toWeight over blendTime seconds (at once for 0).
    /// A null preset gets a fader that blends nothing.
    /// </summary>
    public BlenderStateFader AddState(BlenderState3 state, float blendTime, float fromWeight = 0, float toWeight = 1)
    {
        var fader = new BlenderStateFader(state, blendTime, fromWeight, toWeight);
        if (state != null)
        {
            int firstHeld = _faders.FindIndex(f => f.held);
            _faders.Insert(fader.held || firstHeld < 0 ? _faders.Count : firstHeld, fader);
            Blend();
        }
        return fader;
    }

    void Update()
    {
        foreach (var fader in _faders)
            fader.Update(Time.deltaTime);
        DropHidden();
        Blend();
    }

    void DropHidden()
    {
        int covered = 0;
        for (int i = _faders.Count - 1; i >= 0; i--)
        {
            var fader = _faders[i];
            if (fader.held)
                continue;
            int channels = Channels(fader.state);
            if ((channels & ~covered) == 0)
                _faders.RemoveAt(i);
            else if (!fader.fading && fader.weight >= 1f)
                covered |= channels;
        }
    }

    static int Channels(BlenderState3 s)
    {
        return (s.ambientColor.enabled ? 1 : 0) | (s.waterColor.enabled ? 2 : 0) | (s.rain.enabled ? 4 : 0)
            | (s.wind.enabled ? 8 : 0) | (s.stars.enabled ? 16 : 0);
    }

    void Blend()
    {
        _state.ambientColor.value = BlendChannel(s => s.ambientColor, Color.Lerp);
        _state.waterColor.value = BlendChannel(s => s.waterColor, Color.Lerp);
        _state.rain.value = BlendChannel(s => s.rain, Mathf.Lerp);
        _state.wind.value = BlendChannel(s => s.wind, Mathf.Lerp);
        _state.stars.value = BlendChannel(s => s.stars, Mathf.Lerp);
    }

    T BlendChannel<T>(Func<BlenderState3, BlenderProperty<T>> channel, Func<T, T, float, T> lerp)
    {
        T value = default(T);
        foreach (var fader in _faders)
        {
            var property = channel(fader.state);
            if (property.enabled)
                value = lerp(value, property.value, fader.weight);
        }
        return value;
    }

    /// <summary>
    /// At once: the next game scene's Holder indexes every preset by name as it wakes, within this frame.
    /// </summary>
    void OnDestroy()
    {
        if (_state != null)
            DestroyImmediate(_state);
    }
}
