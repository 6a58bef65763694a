/*
 * Labels one menu entry with the text for its Buttons value in the current language and relabels
 * it whenever the language changes. Menu swaps in the confirm prompt with SetConfirmText and
 * restores the label with SetText.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : MonoBehaviour
{
    public Menu.Buttons button;

    Text _text;

    void Awake()
    {
        // Buttons without a child Text leave _text null, and then both setters do nothing.
        _text = GetComponentInChildren<Text>();
        SetText();
        // Added in Awake and removed in OnDestroy, so an inactive button still follows language
        // changes.
        Language.OnLanguageChanged += HandleOnLanguageChanged;
    }

    void HandleOnLanguageChanged()
    {
        SetText();
    }

    public void SetConfirmText()
    {
        if (_text != null)
        {
            _text.text = Controllers.language.current.menuConfirm;
        }
    }

    public void SetText()
    {
        if(_text != null)
        {
            Texts texts = Controllers.language.current;

            // Values with no case here leave the current text unchanged.
            switch (button)
            {
                case Menu.Buttons.Resume:
                    _text.text = texts.menuResume;
                    break;
                case Menu.Buttons.Restart:
                    _text.text = texts.menuRestart;
                    break;
                case Menu.Buttons.Sound:
                    _text.text = texts.menuSound;
                    break;
                case Menu.Buttons.Language:
                    _text.text = texts.menuLanguage;
                    break;
                case Menu.Buttons.FullScreen:
                    _text.text = texts.menuFullScreen;
                    break;
                case Menu.Buttons.Credits:
                    _text.text = texts.menuCredits;
                    break;
                case Menu.Buttons.Exit:
                    _text.text = texts.menuExit;
                    break;
				case Menu.Buttons.Save:
					_text.text = texts.menuSave;
					break;
            }
        }
    }

    void OnDestroy()
    {
        Language.OnLanguageChanged -= HandleOnLanguageChanged;
    }
}
