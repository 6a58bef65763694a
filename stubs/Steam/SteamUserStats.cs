// Stand-in for the Steam client's user-stats service (the achievements API the game's SteamController
// calls): it records which achievements were unlocked and reset and answers from that record only.
using System.Collections.Generic;

namespace Steam
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> _unlocked = new HashSet<string>();
        static readonly List<string> _cleared = new List<string>();

        // Host-only: what the game did (unlocked now; every reset, in order; how often it stored).
        public static IReadOnlyCollection<string> unlocked { get { return _unlocked; } }
        public static IReadOnlyList<string> cleared { get { return _cleared; } }
        public static int storeCount { get; private set; }

        public static bool SetAchievement(string name)
        {
            _unlocked.Add(name);
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = _unlocked.Contains(name);
            return true;
        }

        // Clears every unlocked achievement when achievementsToo is set (there are no other stats here).
        public static bool ResetAllStats(bool achievementsToo)
        {
            if (achievementsToo)
            {
                _cleared.AddRange(_unlocked);
                _unlocked.Clear();
            }
            return true;
        }

        // Sends what was set or cleared to the service.
        public static bool StoreStats()
        {
            storeCount++;
            return true;
        }

        // Host-only: forget everything between runs.
        public static void Reset()
        {
            _unlocked.Clear();
            _cleared.Clear();
            storeCount = 0;
        }
    }
}
