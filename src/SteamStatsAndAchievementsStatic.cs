/*
 * Tracks a fixed set of Steam achievements held as shared static state. Game code sets the static
 * bAchievement flags, and SetStats then unlocks every entry that is flagged and not yet achieved,
 * and stores the stats. Start must run once after SteamManagerStatic is initialized, because it
 * caches the app id and registers the three callbacks. Those callbacks refresh each entry's
 * achieved state, name and description, and log how stores went. Each achievement's API name is
 * its enum member's text, so the enum, the array and the names registered with Steam must agree.
 */
using UnityEngine;
using Steamworks;

public static class SteamStatsAndAchievementsStatic
{

    /// <summary>
    /// Member names are sent as API names through ToString, so Achievement_Ammo is sent as
    /// "Achievement_Ammo". Renaming a member changes the id sent.
    /// </summary>
    public enum Achievement : int
    {
        Achievement_Ammo,
        Achievement_Bertrand,
        Achievement_Civil,
        Achievement_Eden,
        Achievement_Party,
        Achievement_Garden,
        Achievement_White,
        Achievement_Janeve,
        Achievement_Junkyard,
        Achievement_Vernon,
        Achievement_Laboratory,
        Achievement_Mercenaries,
        Achievement_Temple,
        Achievement_Tree,
        Achievement_Morgan,
        Achievement_BecomeWhite,
        Achievement_Wind,
        Achievement_Wolf
    };

    /// <summary>
    /// A mutable record per achievement. UnlockAchievement writes m_bAchieved, and the
    /// received-stats callback overwrites it.
    /// </summary>
    public class Achievement_t
    {
        public Achievement m_eAchievementID;
        public string m_strName;
        public string m_strDescription;
        public bool m_bAchieved;

        /// <summary>
        /// Creates an Achievement. You must also mirror the data provided here in https://partner.steamgames.com/apps/achievements/yourappid
        /// </summary>
        /// <param name="achievementID">The "API Name Progress Stat" used to uniquely identify the achievement.</param>
        /// <param name="name">The "Display Name" that will be shown to players in game and on the Steam Community.</param>
        /// <param name="desc">The "Description" that will be shown to players in game and on the Steam Community.</param>
        public Achievement_t(Achievement achievementID, string name, string desc)
        {
            m_eAchievementID = achievementID;
            m_strName = name;
            m_strDescription = desc;
            // Stays false until the received-stats callback reads Steam's state or SetStats
            // unlocks the entry.
            m_bAchieved = false;
        }
    }

    // Our GameID
    public static CGameID m_GameID;

    // Achievement array which will hold data about the achievements and their state
    public static Achievement_t[] m_Achievements = new Achievement_t[] {
		new Achievement_t(Achievement.Achievement_Ammo, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Bertrand, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Civil, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Eden, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Party, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Garden, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_White, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Janeve, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Junkyard, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Vernon, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Laboratory, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Mercenaries, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Temple, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Tree, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Morgan, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_BecomeWhite, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Wind, string.Empty, string.Empty),
        new Achievement_t(Achievement.Achievement_Wolf, string.Empty, string.Empty)
	};

    //AchievementsManager
    public static bool bAchievement_Ammo = false;
    public static bool bAchievement_Bertrand = false;
    public static bool bAchievement_Civil = false;
    public static bool bAchievement_Eden = false;
    public static bool bAchievement_Party = false;
    public static bool bAchievement_Garden = false;
    public static bool bAchievement_White = false;
    public static bool bAchievement_Janeve = false;
    public static bool bAchievement_Junkyard = false;
    public static bool bAchievement_Vernon = false;
    public static bool bAchievement_Laboratory = false;
    public static bool bAchievement_Mercenaries = false;
    public static bool bAchievement_Temple = false;
    public static bool bAchievement_Tree = false;
    public static bool bAchievement_Morgan = false;
    public static bool bAchievement_BecomeWhite = false;
    public static bool bAchievement_Wind = false;
    public static bool bAchievement_Wolf = false;

    /// <summary>
    /// Returns before registering anything when Steam is not initialized. In that case m_GameID is
    /// left at its default and no callbacks are registered, so no stats are ever received.
    /// </summary>
    public static void Start()
    {
        if (!SteamManagerStatic.initialized)
        {
            return;
        }

        // Cache the GameID for use in the Callbacks
        m_GameID = new CGameID(SteamUtils.GetAppID());

        // Storing the returned Callback objects in static fields keeps them referenced for as long
        // as the class lives.
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
    }

    /// <summary>
    /// Returns false when Steam is not initialized or the stats request cannot be sent, before any
    /// achievement is touched. Otherwise it returns the result of StoreStats.
    /// </summary>
    public static bool SetStats()
    {
        if (!SteamManagerStatic.initialized)
        {
            return false;
        }

        // RequestCurrentStats only sends the request, and its answer arrives later in
        // OnUserStatsReceived. So the loop below works from the achieved states already held in
        // m_Achievements.
        bool ret = SteamUserStats.RequestCurrentStats();
        if (!ret)
        {
            return false;
        }

        foreach (Achievement_t t in m_Achievements)
        {
            // Entries already marked achieved are skipped, so each one is set at most once unless
            // a later received-stats callback reads it back as false.
            if (t.m_bAchieved)
            {
                continue;
            }

            // Maps each enum member to its own bAchievement flag, and a flag is read only in its
            // case here. Example: bAchievement_Wolf true with Achievement_Wolf not yet achieved
            // calls UnlockAchievement for that entry.
            switch (t.m_eAchievementID)
            {
                case Achievement.Achievement_Ammo:
                    if (bAchievement_Ammo)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Bertrand:
                    if (bAchievement_Bertrand)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Civil:
                    if (bAchievement_Civil)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Eden:
                    if (bAchievement_Eden)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Party:
                    if (bAchievement_Party)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Garden:
                    if (bAchievement_Garden)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_White:
                    if (bAchievement_White)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Janeve:
                    if (bAchievement_Janeve)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Junkyard:
                    if (bAchievement_Junkyard)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Vernon:
                    if (bAchievement_Vernon)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Laboratory:
                    if (bAchievement_Laboratory)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Mercenaries:
                    if (bAchievement_Mercenaries)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Temple:
                    if (bAchievement_Temple)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Tree:
                    if (bAchievement_Tree)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Morgan:
                    if (bAchievement_Morgan)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_BecomeWhite:
                    if (bAchievement_BecomeWhite)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Wind:
                    if (bAchievement_Wind)
                    {
                        UnlockAchievement(t);
                    }
                    break;
                case Achievement.Achievement_Wolf:
                    if (bAchievement_Wolf)
                    {
                        UnlockAchievement(t);
                    }
                    break;
            }
        }

        // StoreStats commits the SetAchievement calls made in the loop, and its outcome arrives
        // later in OnUserStatsStored.
        ret = SteamUserStats.StoreStats();

        return ret;
    }

    private static Callback<UserStatsReceived_t> m_UserStatsReceived;
    private static Callback<UserStatsStored_t> m_UserStatsStored;
    private static Callback<UserAchievementStored_t> m_UserAchievementStored;


    /// <summary>
    /// Helper function to unlock an achievement.
    /// </summary>
    private static void UnlockAchievement(Achievement_t achievement)
    {
        // Marking the entry locally first keeps later SetStats calls from setting it again.
        achievement.m_bAchieved = true;

        // mark it down
        SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());
    }

    /// <summary>
    /// Entries are updated only for this app's results with an OK status. Each achieved flag comes
    /// from Steam, and name and description are refreshed only when that lookup succeeds.
    /// </summary>
    private static void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManagerStatic.initialized)
        {
            return;
        }

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("Received stats and achievements from Steam\n");

                // load achievements
                foreach (Achievement_t ach in m_Achievements)
                {
                    // The out argument writes straight into ach.m_bAchieved, replacing any local
                    // unlock mark.
                    bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
                    if (ret)
                    {
                        // "name" and "desc" are the display attribute keys for the text shown to
                        // players.
                        ach.m_strName = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "name");
                        ach.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "desc");
                    }
                    else
                    {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
                    }
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    /// <summary>
    /// On k_EResultInvalidParam the handler builds an OK received-stats result for this app and
    /// runs OnUserStatsReceived. That rereads every achievement from Steam without sending a new
    /// request.
    /// </summary>
    private static void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("StoreStats - success");
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                Debug.Log("StoreStats - some failed to validate");
                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                // Both fields are set so the handler passes its app id and status checks.
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(callback);
            }
            else
            {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    private static void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            // Logged as an unlock when m_nMaxProgress is 0 and as progress otherwise. Example:
            // current 3 of max 10 prints (3,10).
            if (0 == pCallback.m_nMaxProgress)
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }
}
