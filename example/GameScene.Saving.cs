using System;
using System.IO;
using UnityEngine;

namespace Example
{
    public static partial class GameScene
    {
        // A continued game re-creates what the save lists from the prefabs registered under their
        // paths, and never loads the blocks: the wildlife's spawners are touched here (the other
        // areas touch theirs in their own hooks). A watch prints when the save is written or deleted.
        static partial void BuildSaving()
        {
            _ = Prefabs.DeerPopulation;
            _ = Prefabs.RabbitPopulation;
            _ = Prefabs.BirdsShrub;
            Scenes.Object("Save Watch").AddComponent<SaveWatch>();
        }
    }

    // Host output only: the autosave, the menu's and the developer panel's saves and the game over's
    // deletion write or remove storage.dat without a word; this says when they do.
    public class SaveWatch : MonoBehaviour
    {
        string _file;
        DateTime _written;

        DateTime Written => File.Exists(_file) ? File.GetLastWriteTimeUtc(_file) : DateTime.MinValue;

        void Start()
        {
            _file = Path.Combine(Application.persistentDataPath, "storage.dat");
            _written = Written;
        }

        void LateUpdate()
        {
            var written = Written;
            if (written == _written)
                return;
            _written = written;
            Debug.Log(written == DateTime.MinValue ? "* The saved game is deleted"
                : string.Format("* day {0} {1}: the realm is saved to {2}", Controllers.director.currentDay + 1,
                    HelperFunctions.TimeToString(Controllers.director.currentTime), _file));
        }
    }
}
