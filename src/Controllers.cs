/*
 * Gathers the scene's manager components into static fields during Awake so other code can reach
 * them through this class, and starts the game in Start. Twelve of them, plus the Steam one when
 * enableSteamworks is set, pass through Init, which calls each one's Init in the listed order and
 * records it in controllers. The remaining ones are only looked up. OnLevelLoaded and OnLevelSaved
 * then hand a Storage to every recorded controller in that same order, so they depend on Awake
 * having run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class Controllers : MonoBehaviour
{
    public static Game game;
    public static Blender blender;
    public static Director director;
    public static EnemyController enemyController;
    public static Holder holder;
    public static Kingdom kingdom;
    public static TutorialController tutorialController;
    public static ParticleFX particleFX;
    public static AudioController audioController;
    public static WindController windController;
    public static GrassController grassController;
    public static PayableController payableController;
    public static Language language;
    public static TechUpgrades techUpgrades;
    public static AmbientController ambientController;
    public static PersistentController persistentController;
    public static SteamController steamController;
    public static AchievementController achievementController;
    public static ScreenManager screenManager;

    public bool enableSteamworks;

    /// <summary>
    /// Holds only the controllers found in Awake and passed through Init, in the order they were
    /// initialised. Level load and save calls reach them in this order.
    /// </summary>
    public static List<Controller> controllers;

    void Awake()
    {
        holder = FindObjectOfType<Holder>();

        controllers = new List<Controller>();

        // Each Init runs before the next lookup, so during a controller's Init the static fields
        // assigned further down have not yet been set by this Awake.
        Init(achievementController = FindObjectOfType<AchievementController>());
        Init(kingdom = FindObjectOfType<Kingdom>());
        Init(director = FindObjectOfType<Director>());
        Init(payableController = FindObjectOfType<PayableController>());
        Init(tutorialController = FindObjectOfType<TutorialController>());
        Init(game = FindObjectOfType<Game>());
        Init(techUpgrades = FindObjectOfType<TechUpgrades>());
        Init(audioController = FindObjectOfType<AudioController>());
        Init(blender = FindObjectOfType<Blender>());
        Init(ambientController = FindObjectOfType<AmbientController>());
        Init(persistentController = FindObjectOfType<PersistentController>());
        Init(language = FindObjectOfType<Language>());

        if (enableSteamworks)
            Init(steamController = FindObjectOfType<SteamController>());

        // These are looked up but not initialised or added to controllers, so they get no level
        // load or save calls.
        enemyController = FindObjectOfType<EnemyController>();
        particleFX = FindObjectOfType<ParticleFX>();

        windController = FindObjectOfType<WindController>();

        grassController = FindObjectOfType<GrassController>();

        screenManager = FindObjectOfType<ScreenManager>();
    }

    void Start()
    {
        // Start runs after the Awake calls of the scene's active objects, so the static fields are
        // assigned before the game starts.
        game.StartGame();
    }

    private void Init(Controller controller)
    {
        // A null result, meaning no active instance was found, is logged and left out of
        // controllers.
        if (controller != null)
        {
            controller.Init();
            controllers.Add(controller);
        }
        else
        {
            Debug.LogWarning("Controller not found or disabled.");
        }
    }

    /// <summary>
    /// storage defaults to null and is passed on unchanged to each controller.
    /// </summary>
    public static void OnLevelLoaded(Storage storage = null)
    {
        foreach (Controller controller in controllers)
        {
            controller.OnLevelLoaded(storage);
        }
    }

    public static void OnLevelSaved(Storage storage)
    {
        foreach (Controller controller in controllers)
        {
            controller.OnLevelSaved(storage);
        }
    }
}
