/*
 * Holds one language's text strings as a ScriptableObject asset: menu labels, introduction and
 * game-over messages, tutorial hints, and the language's display name. standardAlphabet flags
 * whether the language uses the standard alphabet.
 */
using UnityEngine;

public class Texts : ScriptableObject
{
    [Header("Menu")]
    public string menuResume;
    public string menuRestart;
    public string menuSound;
    public string menuLanguage;
    public string menuFullScreen;
    public string menuCredits;
    public string menuExit;
    public string menuSave;
    public string menuConfirm;
    public string keyRestart;
    
    [Header("Generic")]
    [TextArea]
    public string introduction;
    [TextArea]
    public string introductionRetry;
    [TextArea]
    public string introductionRetry2;
    public string gameOver;
    public string portalsDestroyed;

    [Header("Tutorial")]
    public string hintMove;
    public string hintLightCampfire;
    public string hintPromoteBeggar;
    public string hintBuyBow;
    public string hintBuyHammer;
    public string hintRun;
    public string hintBuildWall;
    public string hintWaitForWall;
    public string hintFinal;
    public string hintSkipIntro;


    public bool standardAlphabet;
    public string languageName;
}
