/*
 * Gives each villager random skin and outfit colors. A role change spawns the prefab for the new
 * tag in place, copies parent, position, scale, colors and wallet coins, then destroys the old
 * object. Promote maps a tool's tag to a profession, hands a shield to a new knight and plays
 * transition effects. Demote steps down to peasant or beggar without effects.
 */
using UnityEngine;
using System.Collections.Generic;
using Lean;

[RequireComponent(typeof(Wallet))]
public class Character : MonoBehaviour {
  public AudioEmitter spawnSound;
  /// <summary>
  /// Maps a tool tag to the character tag it promotes to. An unlisted tool tag makes the dictionary
  /// lookup in Promote throw.
  /// </summary>
  static Dictionary<string, string> Professions = new Dictionary<string, string> {
    { "Scythe", "Farmer" },
    { "Hammer", "Worker" },
    { "Bow", "Archer" },
    { "Shield", "Knight" }
  };
  Color _skinColor;

  SpriteFX _spriteFX;

  /// <summary>
  /// Never read.
  /// </summary>
  bool hasPickedColors;
  public Color skinColor {
    get {
      return _skinColor;
    }
    set {
      _skinColor = value;
      // Skin drives recolorB and outfit drives recolorA. Both need _spriteFX, which Awake sets
      // before picking colors.
      _spriteFX.recolorB = _skinColor;
    }
  }
  public Color outfitColor {
    get {
      return _spriteFX.recolorA;
    }
    set {
      _spriteFX.recolorA = value;
    }
  }

  void Awake() {
    _spriteFX = Require.Component<SpriteFX>(this);
    PickSkinColor();
    PickOutfitColor(tag);
  }
  void PickSkinColor() {
    skinColor = ColorFunctions.RandomSkinColor();
  }
  public void PickOutfitColor(string forTag) {
    // Beggars get a dark, muted hue from a narrow range; every other tag gets any hue at mid
    // brightness.
    if (forTag == "Beggar") {
      outfitColor = ColorFunctions.HSBToColor(Random.Range(0.08f, 0.12f), 0.24f, Random.Range(0.15f, 0.25f));
    }
    else {
      outfitColor = ColorFunctions.HSBToColor(Random.Range(0f, 1f), 0.25f, Random.Range(0.4f, 0.5f));
    }
  }

  public Character Promote(DroppableTool tool) {
    var character = Promote(Professions[tool.tag]);
    var knight = character.GetComponent<Knight>();
    // The cast yields null for a tool that is not a shield.
    DroppableShield shield = tool as DroppableShield;
    if (knight != null) {
      knight.GrabShield(shield);
    }
    return character;
  }

  public Character Promote(string newTag) {
    // Only a beggar's outfit is re-rolled; other characters keep theirs because ReplaceBy copies
    // it.
    if (tag == "Beggar") {
      PickOutfitColor(newTag);
    }
    var character = ReplaceBy(newTag);
    character.UpgradeTransitionFX();
    Destroy(gameObject);
    return character;
  }

  public Character Demote() {
    Character demoted;
    // Peasants drop to beggars. Knights and archers drop to peasants with a new peasant outfit,
    // and any other tag becomes a peasant keeping its outfit.
    if (CompareTag("Peasant")) {
      demoted = ReplaceBy("Beggar");
      demoted.PickOutfitColor("Beggar");
    }
    else if (CompareTag("Knight")) {
      demoted = ReplaceBy("Peasant");
      demoted.PickOutfitColor("Peasant");
      demoted.skinColor = skinColor;
    }
    else if (CompareTag("Archer")) {
      demoted = ReplaceBy("Peasant");
      demoted.PickOutfitColor("Peasant");
    }
    else {
      demoted = ReplaceBy("Peasant");
    }
    Destroy(gameObject);
    return demoted;
  }

  public void UpgradeTransitionFX() {
    Controllers.particleFX.TransformSparkles(gameObject);
    spawnSound.Play(transform.position);
  }

  Character ReplaceBy(string newTag) {
    var prefab = FetchPrefab(newTag);
    // Instantiate runs the new prefab's Awake at once, which rolls random colors. The assignments
    // below then overwrite them with this character's colors.
    var character = Instantiate(prefab);
    character.transform.parent = transform.parent;
    character.transform.position = transform.position;
    character.transform.localScale = transform.localScale;
    character.skinColor = skinColor;
    character.outfitColor = outfitColor;
    var wallet = character.GetComponent<Wallet>();
    wallet.coins = GetComponent<Wallet>().coins;
    return character;
  }
  Character FetchPrefab(string tag) {
    switch (tag) {
      case "Beggar":
        return Controllers.holder.beggarPrefab;
      case "Peasant":
        return Controllers.holder.peasantPrefab;
      case "Archer":
        return Controllers.holder.archerPrefab;
      case "Farmer":
        return Controllers.holder.farmerPrefab;
      case "Worker":
        return Controllers.holder.workerPrefab;
      case "Knight":
        return Controllers.holder.knightPrefab;
      default:
        // An unknown tag is reported through KingdomException.
        KingdomException.Throw("No prefab found for tag: " + tag, this);
        return null;
    }
  }
}
