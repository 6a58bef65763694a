/*
 * Runs the game's opening as a coroutine and then hands control to the player. RunIntro starts
 * RunSequence, which turns off player controls, sets the Intro game state, plays the soundtrack,
 * points the camera at the intro target and spawns two deer, then starts tutorial hints on timers.
 * PlayerTriedToMove ignores input until _allowEndIntro is set, and the first move after that calls
 * EndIntro, which makes the deer flee and returns control after panDelay. AbortIntro ends the
 * intro at once, with no deer reaction. Both endings use the camera that RunSequence looks up, so
 * RunIntro must have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroSequence : MonoBehaviour
{
    public bool showSkipHintIfTutorialComplete = false;
    /// <summary>
    /// Seconds after the Introduction step during which a move attempt cannot end the intro; this
    /// wait is skipped when the SkipIntro step is shown instead.
    /// </summary>
    public float unresponsivePeriod;
    public float skipButtonHoldDuration;

    public float moveHintDelay;

    public float panDelay;
    [UnityEngine.Serialization.FormerlySerializedAs("deerStartledSound")]
    public AudioEmitter playerMovesSound;
    public AudioClip soundTrack;

    public Deer deerPrefab;

    private CameraDolly _mainCamera;
    private List<Deer> _deers;
    private IEnumerator _coroutine;

    private GameObject _cameraTarget;

    /// <summary>
    /// These two flags gate PlayerTriedToMove, so EndIntro runs at most once and never before
    /// RunSequence has filled _deers.
    /// </summary>
    private bool _allowEndIntro = false;
    private bool _introEnded = false;

    public void RunIntro()
    {
        _coroutine = RunSequence();
        StartCoroutine(_coroutine);
    }

    private IEnumerator RunSequence()
    {
        _mainCamera = Require.Component<CameraDolly>(UnityEngine.Camera.main);

        Controllers.director.playing = false;
        Controllers.game.gameState = Game.GameState.Intro;

        Controllers.kingdom.player.controlsEnabled = false;

        Controllers.audioController.PlayTrack(soundTrack);

        _cameraTarget = Require.UniqueGameObjectWithTag("CameraTargetIntro");

        _mainCamera.SetTarget(_cameraTarget, true, false);

        _deers = new List<Deer>();

        for(int i = 0; i <2; i++)
        {
            // The horizontal offset is in -5..5, and a deer to the right of the target is
            // mirrored: x = 3 gives localScale.x = -1, and x = -2 gives 1.
            Vector3 deerPos = new Vector3(Random.Range(-5f, 5f),0f);
            Deer deer = Instantiate(deerPrefab);
            deer.transform.position = _cameraTarget.transform.position + deerPos;
            deer.transform.localScale = new Vector3(deerPos.x > 0f ? -1: 1, 1f, 1f);
            _deers.Add(deer);
        }
        yield return new WaitForSeconds(2f);
        Controllers.tutorialController.StartStep(TutorialController.Step.Introduction); 
        // Players whose PlayerPrefs record a completed tutorial (value 1) get the SkipIntro step
        // and can end the intro at once; everyone else waits out unresponsivePeriod.
        if(showSkipHintIfTutorialComplete && PlayerPrefs.GetInt("tutorialCompleted", 0) == 1)
        {
            Controllers.tutorialController.StartStep(TutorialController.Step.SkipIntro);
        }
        else
        {
            yield return new WaitForSeconds(unresponsivePeriod);
        }

        _allowEndIntro = true;

        yield return new WaitForSeconds(moveHintDelay);

        Controllers.tutorialController.StartStep(TutorialController.Step.Move);
    }
    public void AbortIntro()
    {
        _introEnded = true;
        // This stops RunSequence and any pending EndIntroInternal, so the camera and controls are
        // restored here directly rather than after panDelay; the deer are left where they are.
        StopAllCoroutines();

        _mainCamera.SetTarget(Controllers.kingdom.player.gameObject, true, true);

        Controllers.kingdom.player.controlsEnabled = true;

        Controllers.game.gameState = Game.GameState.Game;
        Controllers.tutorialController.CompleteStep(TutorialController.Step.SkipIntro);
        Controllers.tutorialController.CompleteStep(TutorialController.Step.Move);
        Controllers.tutorialController.CompleteStep(TutorialController.Step.Introduction);

        Controllers.audioController.FadeCurrentTrack();
    }

    public void EndIntro()
    {
        _introEnded = true;
        // Stopping RunSequence here means the Move step cannot start after the tutorial steps
        // below have been completed.
        StopAllCoroutines();

        playerMovesSound.Play(Controllers.kingdom.player.transform.position);

        Controllers.game.gameState = Game.GameState.Game;
        Controllers.tutorialController.CompleteStep(TutorialController.Step.SkipIntro);
        Controllers.tutorialController.CompleteStep(TutorialController.Step.Move);
        Controllers.tutorialController.CompleteStep(TutorialController.Step.Introduction);


        foreach(Deer deer in _deers)
        {
            deer.RunAwayFrom(Controllers.kingdom.player.gameObject);
        }

        // The camera retarget and the return of controls wait panDelay seconds, and the player
        // still cannot move until then.
        StartCoroutine(EndIntroInternal());
    }

    private IEnumerator EndIntroInternal()
    {
        yield return new WaitForSeconds(panDelay);

        _mainCamera.SetTarget( Controllers.kingdom.player.gameObject, false, true);

        Controllers.kingdom.player.controlsEnabled = true;
    }

    public void PlayerTriedToMove()
    {
        if(_allowEndIntro && !_introEnded)
        {
            EndIntro();
        }
    }
}
