using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    public static partial class GameScene
    {
        // The Director and its timeline graph come with the hub; a chronicle prints what the days bring.
        static partial void BuildDays()
        {
            Scenes.Object("Chronicle").AddComponent<Chronicle>();
        }
    }

    // Host output only: dawn and dusk, each timeline event as the Director fires it, and hits on walls.
    public class Chronicle : MonoBehaviour
    {
        readonly HashSet<Transform> _fired = new HashSet<Transform>();
        readonly Dictionary<Wall, (int hitPoints, float x)> _walls = new Dictionary<Wall, (int, float)>();

        static string Now => string.Format("day {0} {1}", Controllers.director.currentDay + 1, HelperFunctions.TimeToString(Controllers.director.currentTime));

        void OnEnable()
        {
            Kingdom.OnDayStart += Dawn;
            Kingdom.OnDayEnd += Dusk;
        }

        void OnDisable()
        {
            Kingdom.OnDayStart -= Dawn;
            Kingdom.OnDayEnd -= Dusk;
        }

        static void Dawn() => Debug.Log("* Dawn of " + Now + (Controllers.kingdom.isSafe ? ", the realm is safe" : ", enemies still about"));

        static void Dusk() => Debug.Log("* Dusk on " + Now + ", the realm is unsafe");

        void LateUpdate()
        {
            foreach (Transform timelineEvent in Controllers.director.transform)
                if (!timelineEvent.gameObject.activeSelf && _fired.Add(timelineEvent))
                    Debug.Log("* " + Now + " timeline: " + timelineEvent.name);
            if (Time.frameCount % 10 != 0)
                return;
            foreach (var wall in FindObjectsOfType<Wall>())
            {
                if (_walls.TryGetValue(wall, out var seen) && seen.hitPoints != wall.hitPoints)
                    Debug.Log(string.Format("* {0} wall at x {1:0} has {2} of {3} hit points", Now, seen.x, wall.hitPoints, wall.maxHitPoints));
                _walls[wall] = (wall.hitPoints, wall.transform.position.x);
            }
            foreach (var wall in new List<Wall>(_walls.Keys))
                if (wall == null)
                {
                    Debug.Log(string.Format("* {0} wall at x {1:0} is gone", Now, _walls[wall].x));
                    _walls.Remove(wall);
                }
        }
    }
}
