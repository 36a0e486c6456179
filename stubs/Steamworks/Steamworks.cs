// Stand-in for Steamworks.NET (the Steam platform service, not rebuilt): SteamAPI start and
// shutdown, and the user's stats and achievements kept in memory for this process. Replies to
// stats requests and stores are handed to the registered callbacks at once.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct CGameID
    {
        private readonly ulong id;

        public CGameID(AppId_t appId) { id = appId.m_AppId; }

        public static explicit operator ulong(CGameID that) { return that.id; }
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public static class SteamAPI
    {
        internal static bool running;

        /// <summary>
        /// Init always succeeds in this stub, unlike Steamworks.NET, which returns false when the
        /// Steam client is not running.
        /// </summary>
        public static bool Init()
        {
            running = true;
            return true;
        }

        public static void Shutdown()
        {
            running = false;
            Callbacks.handlers.Clear();
        }

        /// <summary>Not Steam API: whether the stand-in service is running (for the host to see).</summary>
        public static bool IsRunning { get { return running; } }
    }

    public static class SteamUtils
    {
        /// <summary>
        /// The app ID is fixed at 1 here, whereas Steam returns the running game's ID.
        /// </summary>
        public static AppId_t GetAppID() { return new AppId_t(1); }
    }

    public static class SteamUserStats
    {
        internal static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        internal static readonly Dictionary<string, bool> stored = new Dictionary<string, bool>();

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.running) return false;
            achievements.Clear();
            foreach (KeyValuePair<string, bool> kv in stored) achievements[kv.Key] = kv.Value;
            // The reply reaches the registered callbacks before this call returns, whereas Steam
            // delivers callbacks later, when SteamAPI.RunCallbacks is called.
            Callbacks.Dispatch(new UserStatsReceived_t { m_nGameID = (ulong)new CGameID(SteamUtils.GetAppID()), m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            achievements.TryGetValue(pchName, out pbAchieved);
            return SteamAPI.running;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            // Steam returns the achievement's localized display name, but here the API name comes
            // back for "name" and an empty string for any other key.
            return pchKey == "name" ? pchName : string.Empty;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.running) return false;
            achievements[pchName] = true;
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamAPI.running) return false;
            ulong game = (ulong)new CGameID(SteamUtils.GetAppID());
            foreach (KeyValuePair<string, bool> kv in achievements)
            {
                bool before;
                stored.TryGetValue(kv.Key, out before);
                stored[kv.Key] = kv.Value;
                if (kv.Value && !before) Callbacks.Dispatch(new UserAchievementStored_t { m_nGameID = game, m_rgchAchievementName = kv.Key });
            }
            Callbacks.Dispatch(new UserStatsStored_t { m_nGameID = game, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (bAchievementsToo)
            {
                achievements.Clear();
                stored.Clear();
            }
            return SteamAPI.running;
        }

        /// <summary>Not Steam API: the achievements that the service has stored (for the host to see).</summary>
        public static IEnumerable<string> StoredAchievements
        {
            get
            {
                foreach (KeyValuePair<string, bool> kv in stored) if (kv.Value) yield return kv.Key;
            }
        }
    }

    internal static class Callbacks
    {
        internal static readonly List<object> handlers = new List<object>();

        internal static void Dispatch<T>(T value)
        {
            foreach (object h in handlers.ToArray())
            {
                Callback<T> callback = h as Callback<T>;
                if (callback != null) callback.dispatch(value);
            }
        }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        internal DispatchDelegate dispatch;

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T> { dispatch = func };
            Callbacks.handlers.Add(callback);
            return callback;
        }
    }
}
