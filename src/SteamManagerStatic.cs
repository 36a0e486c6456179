using UnityEngine;
using Steamworks;

/// <summary>
/// Starts and shuts down the Steam API for the whole process. initialized tells the other Steam
/// code whether it may call Steam.
/// </summary>
public static class SteamManagerStatic
{
    public static bool initialized = false;

    public static void Start()
    {
        if (initialized)
            return;

        initialized = SteamAPI.Init();
        if (!initialized)
            Debug.LogError("SteamAPI.Init() failed");
    }

    public static void ShutDown()
    {
        if (!initialized)
            return;

        SteamAPI.Shutdown();
        initialized = false;
    }
}
