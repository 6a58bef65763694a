/*
 * Runs the pause menu. It keeps keyboard or pad selection and mouse hover in step through the
 * EventSystem, and moves two lights across the selected element or around the pointer. Restart,
 * Exit and Clear need two presses: the first calls InitiateConfirm, and the second runs the
 * action, while any select, hover or cancel calls CancelConfirm. The coat of arms preview
 * refreshes on enable and whenever the kingdom's coat of arms raises OnChanged until the menu is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// Identifies each MenuButton; FindButton returns the first button with a given value, or null
    /// when none has it.
    /// </summary>
    public enum Buttons
    {
        Resume,
        Restart,
        Sound,
        Language,
        FullScreen,
        Credits,
        Exit,
		Clear,
		Save
    }

    public Light menuLight;
    public AnimationCurve lightIntensityCurve;
    public AudioEmitter selectSound;
    public float lightCycleTime = 20f;
    public float lightDistance = 0.5f;
    public float lightRadius = 0.4f;
    public float lightIntensity = 0.7f;

	[Header("Links")]
	public Image pattern;
	public Image emblem;
	public Image shine;

	MenuButton[] _allButtons;
    MenuButton _resumeButton;
    Toggle _fullScreenToggle;
    Slider _soundSlider;
    bool _mouseMoved;
    Vector3 _lastMousePos;
    Light[] _lights;
    MenuButton _currentConfirming;
    EventSystem _eventSystem;
    Rewired.Player _rewired;

    void Awake()
    {
        _eventSystem = Require.UniqueGameObjectWithTag("EventSystem").GetComponent<EventSystem>();
        _rewired = ReInput.players.GetPlayer(0);
        _lights = GetComponentsInChildren<Light>();
        // Passing true includes inactive buttons, so lookups also find buttons that are hidden
        // when the menu wakes.
        _allButtons = GetComponentsInChildren<MenuButton>(true);

        foreach(MenuButton button in _allButtons)
        {
            if (button.button == Buttons.Resume)
            {
                _resumeButton = button;
            }

            if (button.button == Buttons.FullScreen)
            {
                _fullScreenToggle = button.GetComponent<Toggle>();
            }

            if(button.button == Buttons.Sound)
            {
                _soundSlider = button.GetComponent<Slider>();
            }
        }
    }

	void OnEnable()
	{
		// Resume can't be used once the game is over, and Save only works while the kingdom is
		// safe.
		_resumeButton.GetComponent<Button>().interactable = Controllers.game.gameState != Game.GameState.GameOver;
        // Clearing first makes the resume button a fresh selection even if it was still selected
        // when the menu last closed.
        _eventSystem.SetSelectedGameObject(null);
        _eventSystem.SetSelectedGameObject(_resumeButton.gameObject);
        _mouseMoved = false;
        // Remembering the pointer position lets Update detect the first real mouse movement after
        // opening.
        _lastMousePos = Input.mousePosition;
        _soundSlider.value = Controllers.audioController.soundVolume;
		FindButton(Buttons.Save).GetComponent<Button>().interactable = Controllers.kingdom.isSafe;
		UpdateShieldButton();
		// Balanced by the removal in OnDisable, so each opening adds one handler.
		Controllers.kingdom.coatOfArms.OnChanged += HandleOnCoatOfArmsChanged;
	}

	void HandleOnCoatOfArmsChanged()
	{
		UpdateShieldButton();
	}

	void UpdateShieldButton()
	{
		CoatOfArms coatOfArms = Controllers.kingdom.coatOfArms;
		FindButton(Buttons.Clear).GetComponent<Button>().interactable = coatOfArms.stored;

		// The banner preview and the Clear button show only while a coat of arms is stored. The
		// pattern material gets both colours through its recolor properties.
		if(coatOfArms.stored)
		{
			pattern.gameObject.SetActive(true);
			emblem.gameObject.SetActive(true);
			pattern.material.SetColor("_RecolorA", coatOfArms.primaryColor);
			pattern.material.SetColor("_RecolorB", coatOfArms.secondaryColor);
			emblem.color = coatOfArms.emblemColor;
			pattern.sprite = coatOfArms.GetBannerSprite();
			emblem.sprite = coatOfArms.GetEmblemSprite();
			shine.gameObject.SetActive(true);
		}
		else
		{
			pattern.gameObject.SetActive(false);
			emblem.gameObject.SetActive(false);
			shine.gameObject.SetActive(false);
		}
	}

    void Update()
    {
        // Polled every frame so the toggle follows full screen changes made outside the menu.
        _fullScreenToggle.isOn = Screen.fullScreen;

        // The first mouse move after opening drops the keyboard selection so the lights follow the
        // pointer. This happens once per opening.
        if (!_mouseMoved && Input.mousePosition != _lastMousePos)
        {
            _eventSystem.SetSelectedGameObject(null);
            _mouseMoved = true;
        }

        // Any vertical input with nothing selected gives focus back to Resume, so keyboard or pad
        // control can take over again.
        if(_rewired.GetAxis("Vertical") != 0f && _eventSystem.currentSelectedGameObject == null)
        {
            _eventSystem.SetSelectedGameObject(_resumeButton.gameObject);
        }

        // Both factors run from 0 to 1 over lightCycleTime, the second half a cycle ahead. With a
        // 20 second cycle at time 25, factor1 is 0.25 and factor2 is 0.75. Unscaled time keeps
        // them moving whatever Time.timeScale is.
        float lightFactor1 = (Time.unscaledTime % lightCycleTime) / lightCycleTime;
        float lightFactor2 = ((Time.unscaledTime + 0.5f * lightCycleTime) % lightCycleTime) / lightCycleTime;
        Vector3 lightPoint1;
        Vector3 lightPoint2;

        if (_eventSystem.currentSelectedGameObject == null)
        {
            // With nothing selected, both lights wander around the pointer by up to lightRadius on
            // each axis, the first at two turns per cycle and the second at three.
            lightPoint1 = lightPoint2 = GetComponent<Canvas>().worldCamera.ScreenToWorldPoint(Input.mousePosition);
            lightPoint1.x += Mathf.Cos(lightFactor1 * 4f * Mathf.PI) * lightRadius;
            lightPoint1.y += Mathf.Sin(lightFactor2 * 4f * Mathf.PI) * lightRadius;
            lightPoint2.x += Mathf.Cos(lightFactor1 * 6f * Mathf.PI) * lightRadius;
            lightPoint2.y += Mathf.Sin(lightFactor1 * 6f * Mathf.PI) * lightRadius;
        }
        else
        {
            RectTransform rectTrans = _eventSystem.currentSelectedGameObject.GetComponent<RectTransform>();
            // Otherwise the lights sweep from the left edge to the right edge of the selected
            // element's rect, each at its own phase, converted to world space.
            Vector2 local1 = rectTrans.rect.center - new Vector2(rectTrans.rect.width / 2f, 0f);
            Vector2 local2 = rectTrans.rect.center + new Vector2(rectTrans.rect.width / 2f, 0f);
            lightPoint1 = _eventSystem.currentSelectedGameObject.transform.TransformPoint(Vector3.Lerp(local1, local2, lightFactor1));
            lightPoint2 = _eventSystem.currentSelectedGameObject.transform.TransformPoint(Vector3.Lerp(local1, local2, lightFactor2));
        }

        lightPoint1.z = lightPoint2.z = transform.position.z - lightDistance;
        // Moving 30 percent of the way each frame smooths the jump when the selection changes. Two
        // child lights are needed.
        _lights[0].transform.position = Vector3.Lerp(_lights[0].transform.position, lightPoint1, 0.3f);
        _lights[1].transform.position = Vector3.Lerp(_lights[1].transform.position, lightPoint2, 0.3f);
        _lights[0].intensity = lightIntensityCurve.Evaluate(lightFactor1) * lightIntensity;
        _lights[1].intensity = lightIntensityCurve.Evaluate(lightFactor2) * lightIntensity;
    }


    /// <summary>
    /// Leaves only confirmButton usable. Its handler runs the action on the next press because
    /// _currentConfirming then matches it.
    /// </summary>
    public void InitiateConfirm(MenuButton confirmButton)
    {
        _currentConfirming = confirmButton;
        confirmButton.SetConfirmText();

        foreach (MenuButton button in _allButtons)
        {
            if (button != confirmButton)
            {
                SetInteractable(button, false);
            }
        }
    }

    /// <summary>
    /// Does nothing unless a confirm is pending; otherwise it restores every label and re-enables
    /// every button, except Resume, Save and Clear where the menu's opening rules disable them.
    /// </summary>
    public void CancelConfirm()
    {
        if (_currentConfirming != null)
        {
            _currentConfirming = null;
            foreach (MenuButton button in _allButtons)
            {
                button.SetText();
                SetInteractable(button, true);
            }
            _resumeButton.GetComponent<Button>().interactable = Controllers.game.gameState != Game.GameState.GameOver;
            FindButton(Buttons.Save).GetComponent<Button>().interactable = Controllers.kingdom.isSafe;
            UpdateShieldButton();
        }
    }

    void SetInteractable(MenuButton button, bool interactable)
    {
        Button buttonComp = button.GetComponent<Button>();

        if(buttonComp != null)
        {
            buttonComp.interactable = interactable;
        }

        Toggle toggleComp = button.GetComponent<Toggle>();

        if(toggleComp != null)
        {
            toggleComp.interactable = interactable;
        }
    }

    public MenuButton FindButton(Buttons buttonID)
    {
        foreach(MenuButton button in _allButtons)
        {
            if(button.button == buttonID)
            {
                return button;
            }
        }

        return null;
    }

	/// <summary>
	/// Unsubscribes so a closed menu stops redrawing the preview.
	/// </summary>
	void OnDisable()
	{
		Controllers.kingdom.coatOfArms.OnChanged -= HandleOnCoatOfArmsChanged;
	}

    public void OnSelect()
    {
        CancelConfirm();
        selectSound.Play();
    }

    public void OnPointerEnter()
    {
        // Hover drops the keyboard selection so the lights return to the pointer.
        _eventSystem.SetSelectedGameObject(null);
        CancelConfirm();
        selectSound.Play();
    }

    public void OnMove()
    {
    }

    public void OnCancel()
    {
        // Cancel steps back in stages: first out of a pending confirm, then to Resume, and only
        // from Resume does it close the menu.
        if(_currentConfirming != null)
        {
            CancelConfirm();
        }
        else if(_eventSystem.currentSelectedGameObject == _resumeButton.gameObject)
        {
            Controllers.game.HideMenu();
        }
        else
        {
            _eventSystem.SetSelectedGameObject(_resumeButton.gameObject);
        }
    }

	public void ClearButton()
	{
		// A second press while Clear is pending erases the stored coat of arms and restores the
		// buttons.
		if (_currentConfirming != null && _currentConfirming.button == Buttons.Clear)
		{
			Controllers.kingdom.coatOfArms.Clear();
			CancelConfirm();
			UpdateShieldButton();
		}
		else
		{
			InitiateConfirm(FindButton(Buttons.Clear));
		}
	}

    public void ResumeButton()
    {
        Controllers.game.HideMenu();
    }

    public void RestartButton()
    {
        if (_currentConfirming != null && _currentConfirming.button == Buttons.Restart)
        {
            Controllers.game.Restart();
        }
        else
        {
            InitiateConfirm(FindButton(Buttons.Restart));
        }
    }

	public void SaveButton()
	{
		Controllers.persistentController.Save();
		// Stays disabled until the menu reopens or a confirm is cancelled, since those reread
		// isSafe.
		FindButton(Buttons.Save).GetComponent<Button>().interactable = false;
	}

    public void ExitButton()
    {
        if (_currentConfirming != null && _currentConfirming.button == Buttons.Exit)
        {
            Controllers.game.Exit();
        }
        else
        {
            InitiateConfirm(FindButton(Buttons.Exit));
        }
    }

    public void CreditsButton()
    {
        Controllers.game.ShowCredits(true);
    }

    public void LanguageButton()
    {
        Controllers.language.SetNextLanguage();
    }

    public void SetSoundSlider(float value)
    {
        // Each slider change plays the select sound, so the new volume is heard at once.
        Controllers.audioController.soundVolume = value;
        selectSound.Play();
    }

    public void SetFullScreenToggle(bool enabled)
    {
        Controllers.screenManager.SetFullScreen(enabled);
    }
}
