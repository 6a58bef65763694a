using System.Collections;
using Lean;
using UnityEngine;

/// <summary>
/// The pooled coin. Besides Droppable's pick-up rules, a fake coin can fly: to a point, where it
/// stays floating (the coins paid into a payable), or into a wallet, where it goes back to the pool.
/// A coin made real again mid-flight is left to physics.
/// </summary>
public class Coin : Droppable
{
    public float moveDuration = 0.25f;

    public void MoveTo(Vector3 target)
    {
        StartCoroutine(Fly(null, target));
    }

    public void MoveTo(Transform parent, Vector3 localPosition)
    {
        StartCoroutine(Fly(parent, localPosition));
    }

    /// <summary>
    /// Into a wallet, the target follows the owner (and its facing) every frame.
    /// </summary>
    IEnumerator Fly(Transform wallet, Vector3 target)
    {
        bool intoWallet = wallet != null;
        Vector3 start = transform.position;
        for (float t = 0f; t < moveDuration; t += Time.deltaTime)
        {
            if (!fake || (intoWallet && wallet == null))
            {
                break;
            }
            transform.position = Vector3.Lerp(start, intoWallet ? wallet.TransformPoint(target) : target, t / moveDuration);
            yield return null;
        }

        if (intoWallet)
        {
            LeanPool.Despawn(gameObject);
        }
        else if (fake)
        {
            transform.position = target;
        }
    }
}
