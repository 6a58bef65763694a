/*
 * Drives a loading screen. It makes sure exactly one persistent DataCarrier exists and asks it to
 * generate a player and a banner. It then dresses the shown character with the matching king or
 * queen animator, crown and colours while a black curtain fades out. Update starts the Load
 * coroutine on every frame that _loading is false.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public partial class LoadManager : MonoBehaviour
{
    [Header("Data")]
    public RuntimeAnimatorController kingController;
    public RuntimeAnimatorController queenController;
    public Sprite kingCrown;
    public Sprite queenCrown;

    [Header("Links")]
    public Animator animator;
    public SpriteFX spriteFX;
    public SpriteRenderer crown;
    public SpriteRenderer curtain;
    public GameObject dataCarrierPrefab;
    public SpriteRenderer cover;

    bool _loading;
    bool _running;
    DataCarrier _dataCarrier;
    Rewired.Player _rewired;

    void Awake()
    {
        // Starts fully black so the 2 second fade in Start reveals the generated character.
        curtain.color = new Color(0f, 0f, 0f, 1f);
        // Reuses a carrier left from an earlier scene if one is tagged, otherwise creates one that
        // survives scene loads.
        GameObject uniqueCarrier = GameObject.FindGameObjectWithTag("DataCarrier");

        if (uniqueCarrier == null)
        {
            _dataCarrier = Instantiate(dataCarrierPrefab).GetComponent<DataCarrier>();
            DontDestroyOnLoad(_dataCarrier.gameObject);
        }
        else
        {
            _dataCarrier = uniqueCarrier.GetComponent<DataCarrier>();
        }

        _rewired = Rewired.ReInput.players.GetPlayer(0);
    }

    void Start()
    {
        Generate();
        curtain.DOFade(0f, 2f);
    }

    IEnumerator GenerateDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        Generate();
    }

    void Generate()
    {
		_dataCarrier.GeneratePlayer();
		_dataCarrier.GenerateBanner();
        animator.runtimeAnimatorController = _dataCarrier.model == Player.CharacterModel.King ? kingController : queenController;

        // A newly assigned controller starts from its default state, so RunNow is sent again when
        // _running is set.
        if(_running)
        {
            animator.SetTrigger("RunNow");
        }

        crown.sprite = _dataCarrier.model == Player.CharacterModel.King ? kingCrown : queenCrown;
        spriteFX.recolorB = _dataCarrier.skinColor;
        spriteFX.recolorA = _dataCarrier.coatOfArms.primaryColor;
    }

    void Update()
    {
        if (!_loading)
        {
            StartCoroutine(Load());
        }
    }
}
