/*
 * Holds a coin count that Fill shows and Empty hides. When the player walks into it, it opens,
 * spills its coins toward the player and then fades.
 */
using System;
using System.Collections;
using Lean;
using UnityEngine;

public class Chest : MonoBehaviour {
  public int coins;
  public FloatRange spillRange;
  public AudioEmitter dropCoinSound;
  public bool destroyAfterOpen;
  Animator _animator;
  SpriteFX _spriteFX;
  Collider2D _collider;
  /// <summary>
  /// Zero coins means empty, so Fill(0) leaves a visible but empty chest.
  /// </summary>
  public bool isEmpty {
    get {
      return coins == 0;
    }
  }

  void Awake() {
    _animator = Require.Component<Animator>(this);
    _spriteFX = Require.Component<SpriteFX>(this);    
    _collider = Require.Component<Collider2D>(this);
  }

  /// <summary>
  /// Overwrites the count rather than adding, and re-enables the trigger so the chest can be opened
  /// again.
  /// </summary>
  public void Fill(int numCoins) {
    _animator.SetTrigger("Close");
    _collider.enabled = true;
    _spriteFX.FadeIn(0.2f);
    coins = numCoins;
  }
  public void Empty() {
    coins = 0;
    // Hides the chest instantly without a fade and disables its trigger.
    _spriteFX.alpha = 0f;
    _collider.enabled = false;
  }

  void OnTriggerEnter2D(Collider2D other) {
    // Only the player's object opens the chest.
    if (other.gameObject == Controllers.kingdom.player.gameObject) {
      StartCoroutine(SpillCoins());
    }
  }

  /// <summary>
  /// The collider is turned off at once, so only one spill runs; coins spill one every 0.1s after
  /// the opening wait.
  /// The chest fades after 10 seconds and is destroyed only if destroyAfterOpen is set.
  /// </summary>
  IEnumerator SpillCoins() {
    _animator.SetTrigger("Open");
    _collider.enabled = false;
    yield return new WaitForSeconds(0.4f);
    dropCoinSound.Play(transform.position);
    while (coins > 0) {
      // Each coin gets a random sideways push from spillRange and a fixed upward push of 3. The
      // player is set as its receiver.
      var force = new Vector2(spillRange.Random(), 3f);
      var coin = LeanPool.Spawn<Coin>(Controllers.holder.coinPrefab);
      coin.Drop(gameObject, force, new Vector2(0f, 0.25f), Droppable.PickUpPolicy.Nobody);
      coin.goodReceiver = Controllers.kingdom.player.gameObject;
      yield return new WaitForSeconds(0.1f);
      // The count drops only after each 0.1 s wait. With 5 coins, the Empty trigger fires about
      // 0.9 s after opening.
      coins--;
    }
    _animator.SetTrigger("Empty");
    yield return new WaitForSeconds(10f);
    if (destroyAfterOpen) {
      _spriteFX.FadeOut(1f, SpriteFX.EndAction.Destroy);
    }
    else {
      _spriteFX.FadeOut(1f, SpriteFX.EndAction.None);
    }
  }
}
