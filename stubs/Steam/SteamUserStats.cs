// Stand-in for the Steam client's user-stats service (the achievements API the game's SteamController
// calls): it records which achievements were unlocked and reset.
using System.Collections.Generic;

namespace Steam
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> _unlocked = new HashSet<string>();
        static readonly List<string> _cleared = new List<string>();

        // Host-only: what the game did (unlocked now; every reset, in order).
        public static IReadOnlyCollection<string> unlocked { get { return _unlocked; } }
        public static IReadOnlyList<string> cleared { get { return _cleared; } }

        public static void SetAchievement(string name)
        {
            _unlocked.Add(name);
        }

        // Clears every unlocked achievement when achievementsToo is set (there are no other stats here).
        public static void ResetAllStats(bool achievementsToo)
        {
            if (achievementsToo)
            {
                _cleared.AddRange(_unlocked);
                _unlocked.Clear();
            }
        }

        // Sends what was set or cleared to the service; here the record is already all there is.
        public static void StoreStats()
        {
        }

        // Host-only: forget everything between runs.
        public static void Reset()
        {
            _unlocked.Clear();
            _cleared.Clear();
        }
    }
}
