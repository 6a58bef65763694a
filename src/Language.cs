/*
 * Builds the live text set by copying every string field of the chosen language into one private
 * Texts instance. Along the way it resolves [male/female] choices and {Name} control placeholders.
 * The language name persists in PlayerPrefs. Control texts start as keyboard, switch to XBOX or PS
 * for a joystick found after 5 s or on the first connection, and switch back to keyboard on
 * arrow-key use. Every change rebuilds the set and raises OnLanguageChanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class Language : Controller {
  public delegate void LanguageEvent();
  public static event LanguageEvent OnLanguageChanged;

  /// <summary>
  /// Matches {Word}; group 1 names a ControlTexts field.
  /// </summary>
  static readonly Regex templateRegex = new Regex(@"\{([\w]+)\}");
  /// <summary>
  /// Matches [a/b] with no brackets or backslashes inside; group 1 is the male text, group 2 the
  /// female text.
  /// </summary>
  static readonly Regex genderRegex = new Regex(@"\[([^\\\[\]]+)\/([^\\\[\]]+)\]");

  public Texts defaultTexts;
  public ControlTexts defaultControls;
  public List<Texts> includedLanguages;

  [Header("Presets")]
  public ControlTexts keyboardControls;
  public ControlTexts XBOXControls;
  public ControlTexts PSControls;

  Texts _texts;
  ControlTexts _controls;
  /// <summary>
  /// Defaults to Male, the first enum value.
  /// </summary>
  Gender _gender;

  bool _inputDeviceIdentified;
  bool _keyboardWasUsed;
  bool _controllersChecked;
  public enum Gender { Male, Female }

  public Texts current {
    get {
      return _current;
    }
  }

  /// <summary>
  /// Fallback when no controller exists. Each call builds a new English+XBOX set with the default
  /// Female gender.
  /// </summary>
  public static Texts GetCurrent() {
    if (Controllers.language != null) {
      return Controllers.language.current;
    }
    foreach (var textSet in Resources.FindObjectsOfTypeAll<Texts>()) {
      if (textSet.name == "English") {
        foreach (var controlSet in Resources.FindObjectsOfTypeAll<ControlTexts>()) {
          if (controlSet.name == "XBOX") {
            var result = ScriptableObject.CreateInstance<Texts>();
            InsertControls(result, textSet, controlSet);
            return result;
          }
        }
      }
    }
    Debug.LogWarning("Languages not loaded. Select a language in the projectbrowser and try again.");
    return null;
  }

  Texts _current;

  /// <summary>
  /// _current is created once and rewritten in place. If no saved name matches, defaultTexts stays.
  /// Init rebuilds twice and raises the event twice.
  /// </summary>
  public override void Init() {
    _current = ScriptableObject.CreateInstance<Texts>();
    _texts = defaultTexts;
    _controls = defaultControls;
    foreach (var language in includedLanguages) {
      if (language.name == PlayerPrefs.GetString("language", "NONE")) {
        SetLanguage(language);
      }
    }
    UpdateCurrent();
    
    SetControls(keyboardControls);

    StartCoroutine(CheckForControllers());
  }

  /// <summary>
  /// After 5 s, the first joystick's name picks a preset. Then keyboard detection in Update is
  /// enabled.
  /// </summary>
  IEnumerator CheckForControllers() {
    yield return new WaitForSeconds(5);
    var player = ReInput.players.GetPlayer(0);
    var joysticks = player.controllers.Joysticks;
    if (joysticks.Count > 0) {
      AssignControlTexts(joysticks[0].hardwareName);
    }

    _controllersChecked = true;
  }

  /// <summary>
  /// Any name without "xbox", ignoring case, gets PS texts.
  /// </summary>
  void AssignControlTexts(string hardwareName) {
    hardwareName = hardwareName.ToLower();
    if (hardwareName.Contains("xbox")) {
      Controllers.language.SetControls(XBOXControls);
    }
    else {
      Controllers.language.SetControls(PSControls);
    }
  }

  public override void OnLevelLoaded(Storage storage = null) {
    // Subscribes on every level load, once: a load in the same scene replaces the handler, and
    // OnDestroy removes it.
    ReInput.ControllerConnectedEvent -= HandleControllerConnectedEvent;
    ReInput.ControllerConnectedEvent += HandleControllerConnectedEvent;
  }

  void OnDestroy() {
    ReInput.ControllerConnectedEvent -= HandleControllerConnectedEvent;
  }

  /// <summary>
  /// Switches to keyboard texts at most once, on the first arrow key press.
  /// </summary>
  void Update() {
    if (!_keyboardWasUsed && _controllersChecked) {
      if (    Input.GetKey(KeyCode.UpArrow)
          ||  Input.GetKey(KeyCode.RightArrow)
          ||  Input.GetKey(KeyCode.LeftArrow)
          ||  Input.GetKey(KeyCode.DownArrow)) {
        Controllers.language.SetControls(keyboardControls);
        _keyboardWasUsed = true;
      }
    }
  }

  public void SetNextLanguage() {
    var index = includedLanguages.IndexOf(_texts);
    // Wraps around: with 3 languages, index 2 goes to 0. If _texts is not in the list, IndexOf
    // gives -1 and the first language is chosen.
    index = (index + 1) % includedLanguages.Count;
    SetLanguage(includedLanguages[index]);
  }


  public void SetLanguage(Texts newLanguage) {
    _texts = newLanguage;
    PlayerPrefs.SetString("language", newLanguage.name);
    UpdateCurrent();
  }

  public void SetGender(Gender gender) {
    _gender = gender;
    UpdateCurrent();
  }

  public void SetControls(ControlTexts newControls) {
    _controls = newControls;
    UpdateCurrent();
  }

  void UpdateCurrent() {
    _current.standardAlphabet = _texts.standardAlphabet;
    InsertControls(_current, _texts, _controls, _gender);

    if (OnLanguageChanged != null)
      OnLanguageChanged();
  }

  /// <summary>
  /// Gender choices are resolved before placeholders, so either option may contain {Name}. Example:
  /// "[He/She] pressed {jump}" with Female and jump "A" gives "She pressed A". Placeholders with no
  /// matching field stay as they are.
  /// </summary>
  static void InsertControls(Texts final, Texts language, ControlTexts controls, Gender gender = Gender.Female) {
    foreach (var field in typeof(Texts).GetFields()) {
      if (field.FieldType == typeof(string)) {
        string value = (string)field.GetValue(language);
        foreach (Match match in genderRegex.Matches(value)) {
          string key = match.Groups[0].Value;
          string maleText = match.Groups[1].Value;
          string femaleText = match.Groups[2].Value;
          if (gender == Gender.Male) {
            value = value.Replace(key, maleText);
          }
          else {
            value = value.Replace(key, femaleText);
          }
        }

        foreach (Match match in templateRegex.Matches(value)) {
          string key = match.Groups[0].Value;
          string controlName = match.Groups[1].Value;
          var controlField = typeof(ControlTexts).GetField(controlName);
          if (controlField != null) {
            string control = (string)controlField.GetValue(controls);
            value = value.Replace(key, control);
          }
        }

        field.SetValue(final, value);
      }
    }
  }

  void HandleControllerConnectedEvent(ControllerStatusChangedEventArgs args) {
    // Only the first connection ever picks a preset.
    if (!_inputDeviceIdentified) {
      var controller = ReInput.controllers.GetController(args.controllerType, args.controllerId);
      AssignControlTexts(controller.hardwareName);
      _inputDeviceIdentified = true;
    }
  }
}
