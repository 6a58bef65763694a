using Steam;

/// <summary>
/// The store platform's side of the achievements; only registered when Controllers.enableSteamworks.
/// </summary>
public class SteamController : Controller
{
    public void UnlockAchievement(string id)
    {
        SteamUserStats.SetAchievement(id);
        SteamUserStats.StoreStats();
    }

    public void ResetAchievements()
    {
        SteamUserStats.ResetAllStats(true);
        SteamUserStats.StoreStats();
    }
}
