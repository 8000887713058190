/*
 * Sets up Google Play Games as Unity's Social platform and exposes sign-in state and a shared
 * store object. Init must run first: it configures the Play Games client with saved games enabled
 * and activates it. Only after that does Init mark the class initialized, and every other member
 * checks that flag. SignIn authenticates through Social.localUser and, on success, notifies
 * ProgressionManager before it reports to the caller.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Balancity.Services
{
internal class GameServices
{
    private static bool sInitialized = false;
    /// <summary>
    /// One GameStore instance is built with the class and returned by the GameStore property; Init
    /// does not initialize it.
    /// </summary>
    private static GameStore s_gameStore = new GameStore();

    public GameServices ()
    {
    }

    public static bool Connected
    {
        get {
            // Returns false before Init without reading Social.localUser.
            return (sInitialized && Social.localUser.authenticated);
        }
    }

    public static string Username
    {
        get {
            return sInitialized ? Social.localUser.userName : string.Empty;
        }
    }

    public static bool CanDoCloudStorage()
    {
         return Connected;
    }

    public static void Init()
    {
        StartGooglePlayServices();
        sInitialized = true;
    }
    
    private static void StartGooglePlayServices()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames().Build();
        PlayGamesPlatform.InitializeInstance(config);

        // Activate the Play Games platform. This will make it the default
        // implementation of Social.Active
        PlayGamesPlatform.Activate();
     }
    
    public static void SignIn(Action<bool> callback)
    {
        if (!sInitialized)
        {
            Debug.LogError("Need to call Init() before working with GameServices!");
            if (callback != null)
            {
                callback(false);
            }
            return;
        }
        
        // A user who is already authenticated gets true at once, with no second Authenticate call.
        if (Connected)
        {
            if (callback != null)
            {
                callback(true);
            }
            return;
        }
        
        Social.localUser.Authenticate(success => {
            if (success)
            {
                Debug.Log("Social login successful!");
                // Progression is told about the login before the caller's callback runs.
                ProgressionManager.Instance.OnSocialLogin();
            }
            else
            {
                Debug.LogError("Failed to login to social platform");
            }
            if (callback != null)
            {
                callback(success);
            }       
        });
    }

    public static void SignOut()
    {
        if (!sInitialized)
        {
            Debug.LogError("Need to call Init() before working with GameServices!");
            return;
        }
        
        Debug.Log("Sign out from social platform");
        PlayGamesPlatform.Instance.SignOut();
    }

    // Access to the game store functionality.
    public static GameStore GameStore
    {
        get {
            return s_gameStore;
        }
    }
}

}//end ns
