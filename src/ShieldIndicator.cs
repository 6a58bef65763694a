/*
 * Shows the banner for one shield slot on one side of the kingdom as it moves through the Empty,
 * Available, Taken and Broken states. Setting status updates the visuals. Available spawns a
 * kinematic shield pickup tinted like this indicator, Taken reveals the banner with a vertical
 * grow tween, and Broken swaps in the torn sprite. Callbacks from the shield and its knight change
 * the state, and CanBuy allows a purchase only from Empty or Broken.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(SpriteFX))]
[RequireComponent(typeof(SpriteRenderer))]
public class ShieldIndicator : MonoBehaviour {
  public enum Status { Empty, Available, Taken, Broken }

  public DroppableShield shieldPrefab;
  public Kingdom.Side side;
  public Transform shieldPosition;
  public Sprite bannerSprite;
  public Sprite bannerSpriteTorn;

  SpriteRenderer _spriteRenderer;
  SpriteFX _spriteFX;
  Banner _banner;

  Status _status;

  void Awake() {
    _spriteRenderer = Require.Component<SpriteRenderer>(this);
    _spriteFX = Require.Component<SpriteFX>(this);
    _banner = Require.Component<Banner>(this);
  }

  public void Initialize(Kingdom.Side side, int rank) {
    this.side = side;

    this.rank = rank;

    // Banners are opaque when the kingdom has a darker flag and on the opposite side of the villagers.
    _banner.solid = Controllers.kingdom.coatOfArms.primaryColor.grayscale < 0.5 ^ side == Kingdom.Side.Left;
  
    // Invert shields on alternate ranks.
    _banner.inverted = (rank % 2) > 0;

    // Initialize must run after Awake, since setting status uses the renderer cached there.
    status = Status.Empty;
  }

  public int rank { get; set; }

  public Status status {
    get {
      return _status;
    }
    set {
      switch (value) {
      case Status.Empty:
        _spriteRenderer.enabled = false;
        break;
      case Status.Available:
        _spriteRenderer.enabled = false;
        MakeAvailable();
        break;
      case Status.Taken:
        _spriteRenderer.sprite = bannerSprite;
        _spriteRenderer.enabled = true;
        // From() makes the banner grow from zero height up to its current scale over 0.6 seconds.
        transform.DOScaleY(0, .6f).From().SetEase(Ease.InOutQuart);
        break;
      case Status.Broken:
        _spriteRenderer.sprite = bannerSpriteTorn;
        break;
      }
      _status = value;
    }
  }

  public bool CanBuy() {
    return status == Status.Empty || status == Status.Broken;
  }

  void MakeAvailable() {
    DroppableShield shield = Instantiate(shieldPrefab);
    shield.transform.position = shieldPosition.transform.position;
    shield.transform.parent = transform.parent;
    shield.shieldIndicator = this;
    shield.dropper = gameObject;
    shield.GetComponent<Rigidbody2D>().isKinematic = true;
    shield.GetComponent<SpriteFX>().BlinkOverlay();

    // Color shield like indicator.
    SpriteFX fx = shield.GetComponent<SpriteFX>();
    // The recolor pair is copied after instantiation, so the shield takes this indicator's colors
    // rather than the prefab's.
    fx.recolorA = _spriteFX.recolorA;
    fx.recolorB = _spriteFX.recolorB;
    fx.BlinkOverlay();
  }

  public void OnKnightDestroyed() {
    status = Status.Broken;
  }

  public void OnShieldTaken() {
    status = Status.Taken;
  }

  public void OnShieldDestroyed() {
    // Only an untaken shield frees the slot. Once the shield is Taken or Broken, its destruction
    // leaves the banner unchanged.
    if (status == Status.Available) {
      status = Status.Empty;
    }
  }
}
