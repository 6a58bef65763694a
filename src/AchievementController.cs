/*
 * Tracks progress as integer counters and boolean flags indexed by the Counter and Flag enums, and
 * unlocks achievements whose trigger matches a change. Init makes per-run copies of the
 * achievement assets. OnLevelLoaded builds or restores the arrays and opens the gate; setter calls
 * made before it are ignored. Each setter call tests the uncompleted copies bound to that counter
 * or flag, and a coroutine then reports a met achievement to the Steam controller, logs it and can
 * show it on screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;
using System;

public class AchievementController : Controller
{
    /// <summary>
    /// Achievement assets whose completed state Init resets; only their instantiated copies are
    /// ever checked.
    /// </summary>
    public Achievement[] achievements;

    public Text logText;
    public bool logOnScreen;

    private int[] _counters;
    private bool[] _flags;

    private Achievement[] _runtimeAchievements;

    /// <summary>
    /// Set only by OnLevelLoaded; the setters test it because the arrays are still null before
    /// then.
    /// </summary>
    private bool _ready;

    public int[] counters { get { return _counters; } }
    public bool[] flags { get { return _flags; } }

    public enum Counter
    {
        None,
        Day,
        HuntedRabbits,
        Archers,
        HuntedDeers,
        KilledEnemies,
        DestroyedPortals,
        ClearedLand
    }

    public enum Flag
    {
        None,
        WorkerAcquired,
        FreeWallBuilt,
        LitUpFire,
        Galloped,
        CoinDroppedOnGround,
        WallBuilt,
        PortalsDestroyed,
        CoinFellOut
    }

    public override void Init()
    {
        _runtimeAchievements = new Achievement[achievements.Length];

        foreach (var a in achievements)
        {
            a.completed = false;
        }

        for (int i=0;i<achievements.Length;i++)
        {
            // Checks run against these copies, so progress on them leaves the assets untouched.
            _runtimeAchievements[i] = Instantiate(achievements[i]);
        }
    }

    public override void OnLevelLoaded(Storage storage = null)
    {
        if (storage == null || storage.achievementControllerData == null)
        {
            _counters = new int[Enum.GetValues(typeof(Counter)).Length];
            _flags    = new bool[Enum.GetValues(typeof(Flag)).Length];
        }
        else
        {
            AchievementControllerData achievementsStorage = (AchievementControllerData)storage.achievementControllerData;

            // Sized for the enums as well, so a save made before a value was appended still
            // has a slot for it.
            _counters = new int[Math.Max(achievementsStorage.counters.Length, Enum.GetValues(typeof(Counter)).Length)];
            _flags    = new bool[Math.Max(achievementsStorage.flags.Length, Enum.GetValues(typeof(Flag)).Length)];

            // Saved values fill from index 0, so with 7 saved counters in an 8-slot array, slot 7
            // stays 0.
            achievementsStorage.counters.CopyTo(_counters, 0);
            achievementsStorage.flags.CopyTo(_flags, 0);
        }
        
        _ready = true;
    }

    public override void OnLevelSaved(Storage storage)
    {
        AchievementControllerData achievementsStorage = new AchievementControllerData();

        // Fresh arrays, so later changes to the live counters do not alter the stored data.
        achievementsStorage.counters = new int[_counters.Length];
        achievementsStorage.flags    = new bool[_flags.Length];

        _counters.CopyTo(achievementsStorage.counters, 0);
        _flags.CopyTo(achievementsStorage.flags, 0);

        storage.achievementControllerData = achievementsStorage;
    }

    public void SetCounter(Counter counter, int value)
    {
        if (!_ready)
            return;

        _counters[(int)counter] = value;

        Check(counter, Flag.None);
    }

    public void IncrementCounter(Counter counter)
    {
        if (!_ready)
            return;

        _counters[(int)counter]++;

        Check(counter, Flag.None);
    }

    public void SetFlag(Flag flag)
    {
        // Returning on an already-set flag means Check runs only the first time each flag is
        // raised.
        if (!_ready || _flags[(int) flag])
            return;

        _flags[(int)flag] = true;

        Check(Counter.None, flag);
    }

    private void Check(Counter triggeringCounter, Flag triggeringFlag)
    {
        foreach (Achievement achievement in _runtimeAchievements)
        {
            if (achievement.completed)
                continue;

            // An achievement whose trigger is None never matches, and passing None here matches
            // nothing, so each change tests only achievements bound to that exact counter or flag.
            if ((achievement.triggeringCounter != Counter.None && achievement.triggeringCounter == triggeringCounter) ||
                (achievement.triggeringFlag != Flag.None && achievement.triggeringFlag == triggeringFlag))
            {
                if (achievement.CheckConditions())
                    StartCoroutine(UnlockAchievement(achievement));
            }
        }
    }

    private IEnumerator UnlockAchievement(Achievement achievement)
    {
        string ID = achievement.steamID;
        // A non-None identifier is appended by its enum name, giving distinct IDs that share one
        // base steamID.
        if (achievement.identifier != Achievement.Identifier.None)
        {
            ID += achievement.identifier.ToString();
        }

        // ReferenceEquals bypasses Unity's overloaded null comparison and tests only for a null
        // reference.
        if (!ReferenceEquals(Controllers.steamController, null))
        {
            Controllers.steamController.UnlockAchievement(ID);
        }

        Debug.Log("Achievement unlocked: " + ID);

        if (logOnScreen == true)
        {
            logText.text = achievement.description;
            // All unlocks share one Text, so whichever coroutine finishes its wait clears the text
            // then on display.
            yield return new WaitForSeconds(10f);
            logText.text = string.Empty;
        }
    }
}
