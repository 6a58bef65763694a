/*
 * Holds the coat of arms and a randomly chosen ruler look. On Awake it loads the coat of arms,
 * randomizes it only when none was stored, and picks a King or Queen model with a random skin
 * colour.
 */
using System;
using UnityEngine;

public class DataCarrier : MonoBehaviour
{
    public CoatOfArms coatOfArms;
    public int numberOfBannerEmblems;
    public int numberOfBannerPatterns;

    public Player.CharacterModel model { get; private set; }
    public Color skinColor { get; private set; }

    void Awake()
    {
        coatOfArms = new CoatOfArms();
        coatOfArms.Load();
        GenerateBanner();
        GeneratePlayer();
    }

    public void GenerateBanner()
    {
        if (!coatOfArms.stored)
            coatOfArms.Randomize();
    }

    public void GeneratePlayer()
    {
        model = UnityEngine.Random.value > 0.5f ? Player.CharacterModel.King : Player.CharacterModel.Queen;
        skinColor = ColorFunctions.RandomSkinColor();
    }
}
