/*
 * Wraps the Facebook Unity SDK in one static entry point. Init starts the SDK once, and if a
 * session already exists it runs the same post-login step that Login runs after a successful
 * dialog. That shared step sends the access token to Services.OnlineServices, then asks the Graph
 * API for the player's name, keeps it in m_userName and forwards it with the user id. Login only
 * works after Init has finished. Profile pictures are fetched per user id and cached as sprites.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace Balancity
{
    public static class FacebookConnection
    {
        private static readonly List<string> readPermissions = new List<string> { "public_profile", "email", "user_friends" };
        
        /// <summary>
        /// Stays null until the /me request in OnLoginOk succeeds, so GetUserName returns null
        /// before that or after a failed request.
        /// </summary>
        private static string m_userName;
        public static string GetUserName(){return m_userName;}

        public static void Init()
        {
            if (FB.IsInitialized)
            {
                return;
            }

            // The delegate runs once the SDK has started; a session restored from an earlier run
            // is handled here like a fresh login.
            FB.Init(delegate
            { 
                Debug.Log("Facebook init ok! logged in: " + FB.IsLoggedIn);
                FB.ActivateApp();
                if (FB.IsLoggedIn)
                {
                    OnLoginOk();
                }
            }, OnHideUnity);
        }

        public static bool IsConnected()
        {
            return FB.IsLoggedIn;
        }
        
        private static void OnHideUnity(bool isGameShown)
        {
            
        }

        /// <summary>
        /// Reports through loginCallback, which may be null. It reports false at once when the SDK
        /// is not initialized. Otherwise it reports FB.IsLoggedIn after the dialog closes, so an
        /// error or a cancel reports false unless a session already exists.
        /// </summary>
        public static void Login(Action<bool> loginCallback)
        {
            if (!FB.IsInitialized)
            {
                Debug.LogError("Can't login if FB is not initialized!");
                if (loginCallback != null)
                {
                    loginCallback(false);
                }
                return;
            }
            
            Debug.Log("Start Facebook Login with read permissions");
            FB.LogInWithReadPermissions(readPermissions, delegate(ILoginResult result)
            {
                if (result.Error != null)
                {
                    // handle error
                    Debug.LogError(result.Error);
                }
                else if (FB.IsLoggedIn)
                {
                    Debug.Log("Logged in to facebook with read permissions");
                    OnLoginOk();
                }
                else
                {
                    // user cancelled login
                    Debug.Log("Cancelled Login pop up confirmation");
                }
                if (loginCallback != null)
                {
                    loginCallback(FB.IsLoggedIn);
                }
            });
        }

        public static void Logout()
        {
            // The token is read before FB.LogOut, while CurrentAccessToken still belongs to the
            // session being closed.
            Services.OnlineServices.OnLogOutFacebook(AccessToken.CurrentAccessToken.TokenString);
            
            Debug.Log("Facebook: Logout");
            FB.LogOut();
        }

        private static void OnLoginOk()
        {
            Services.OnlineServices.OnLogInFacebook(AccessToken.CurrentAccessToken.TokenString);

            FB.API("/me?fields=name", HttpMethod.GET, delegate(IGraphResult result) {
                if (result.Error != null)
                {
                    // handle error
                    Debug.LogError("error getting FB user name! " + result.Error);
                }
                else
                {
                    // The `as` cast gives null when the name value is not a string.
                    m_userName = result.ResultDictionary["name"] as string;
                    
                    Services.OnlineServices.UpdateFacebookInfo(m_userName, AccessToken.CurrentAccessToken.UserId);
                }
            });
        }

        /// <summary>
        /// Keyed by the id passed to GetProfilePicture and created on first use; entries are added
        /// but never removed.
        /// </summary>
        private static Dictionary<string, Sprite> m_profilePictures;
        
        public static void GetProfilePicture(string userId, Action<Sprite> getPictureCallback)
        {
            if (m_profilePictures == null){m_profilePictures = new Dictionary<string, Sprite>();}
            
            Sprite cached;
            // A cache hit calls back synchronously, before GetProfilePicture returns; a miss calls
            // back later, when the Graph request completes.
            if (m_profilePictures.TryGetValue(userId, out cached))
            {
                getPictureCallback(cached);
                return;
            }
            
            FB.API("/" + userId + "/picture?type=square&height=128&width=128", Facebook.Unity.HttpMethod.GET, 
                delegate(Facebook.Unity.IGraphResult result)
                {
                    if (result.Error != null)
                    {
                        // handle error
                        Debug.LogError("failed to get FB profile picture: " + result.Error);
                        // Failures are not cached, so a later call for the same id sends the
                        // request again.
                        getPictureCallback(null);
                    }
                    else
                    {
                        // The rect matches the 128x128 size requested in the URL.
                        var sprite = Sprite.Create(result.Texture, new Rect(0, 0, 128, 128), Vector2.zero);
                        m_profilePictures[userId] = sprite;
                        getPictureCallback(sprite);
                    }
                });
        }
    }
}
