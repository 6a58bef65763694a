using System;
using UnityEngine;

/// <summary>
/// Tells the object's other components that it was stunned (Bumpable stuns it when it is bumped).
/// </summary>
public class Stunnable : MonoBehaviour
{
    public event Action OnStunned;

    public void Stun()
    {
        if (OnStunned != null)
        {
            OnStunned();
        }
    }
}
