using System.Collections;
using UnityEngine;

/// <summary>
/// Something an enemy can bump into. The bump stuns it, hands the hit on to what it is, then, after
/// holding it still for holdDuration, knocks it away from the bumper: a knight loses stamina (and
/// its shield once that runs out), the ruler loses coins or, with none left, the crown, and any
/// other citizen is demoted.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class Bumpable : MonoBehaviour
{
    public int coinsKnockedLoose = 1;

    public void BumpedInto(GameObject bumper, float holdDuration, float force, float upForce)
    {
        float direction = transform.position.x < bumper.transform.position.x ? -1f : 1f;
        StartCoroutine(Bump(bumper, holdDuration, new Vector2(direction * force, upForce)));
    }

    IEnumerator Bump(GameObject bumper, float holdDuration, Vector2 push)
    {
        var body = GetComponent<Rigidbody2D>();
        var stunnable = GetComponent<Stunnable>();
        if (stunnable != null)
        {
            stunnable.Stun();
        }
        if (holdDuration > 0f)
        {
            body.velocity = Vector2.zero;
            yield return new WaitForSeconds(holdDuration);
        }

        var knight = GetComponent<Knight>();
        var player = GetComponent<Player>();
        var character = GetComponent<Character>();
        if (knight != null)
        {
            knight.HandleOnBumped(bumper);
            if (knight.stamina < 0)
            {
                body = character.Demote().GetComponent<Rigidbody2D>();
            }
        }
        else if (player != null)
        {
            var wallet = GetComponent<Wallet>();
            if (wallet.coins > 0)
            {
                for (int i = 0; i < coinsKnockedLoose && wallet.coins > 0; i++)
                {
                    wallet.DropCoin(new Vector2(Mathf.Sign(push.x) * Random.Range(1f, 2f), 2.5f), Droppable.PickUpPolicy.AnybodyExceptDropper);
                }
            }
            else if (player.hasCrown)
            {
                player.LoseCrown(push);
            }
        }
        else if (character != null)
        {
            body = character.Demote().GetComponent<Rigidbody2D>();
        }

        body.AddForce(push, ForceMode2D.Impulse);
    }
}
