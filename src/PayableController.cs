/*
 * Tracks which payable tags may be paid as a default state plus a set of tags that differ from it,
 * and raises the static OnPayableEnabledChange event after every change. Init must run before
 * IsEnabled or either setter, because it creates the set.
 */
using UnityEngine;
using System.Collections.Generic;

public class PayableController : Controller
{
    public delegate void PayableEvent(string payableTag);
    public delegate void PayableControllerEvent();
    public static event PayableControllerEvent OnPayableEnabledChange;

    HashSet<string> _exceptions;
    bool _enabledByDefault = true;

    public bool IsEnabled(string tag)
    {
        if (_enabledByDefault)
            return !_exceptions.Contains(tag);
        else
            return _exceptions.Contains(tag);
    }

    public void SetAllEnabled(bool enabled)
    {
        _enabledByDefault = enabled;
        // Setting a new default clears every per-tag exception.
        _exceptions.Clear();

        if (OnPayableEnabledChange != null)
            OnPayableEnabledChange();
    }

    public void SetTagEnabled(string tag, bool enabled)
    {
        // XOR is true when the requested state differs from the default, so the tag is stored as
        // an exception. With default enabled and enabled=false the tag is added; with enabled=true
        // it is removed.
        if (_enabledByDefault ^ enabled)
            _exceptions.Add(tag);
        else
            _exceptions.Remove(tag);

        if (OnPayableEnabledChange != null)
            OnPayableEnabledChange();
    }

    public override void Init()
    {
        _exceptions = new HashSet<string>();
    }
}
