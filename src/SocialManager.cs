/*
 * Ties Facebook and Google Play Games into the game. Start signs in to Play Games and initialises
 * Facebook. An existing login, or a later LoginFacebook, runs OnFacebookLoggedIn, which syncs the
 * Facebook id with the server, fetches the display name and queues the pending app requests.
 * Update pops the first request once a PopupManager exists; later ones wait until
 * PopNextAppRequest runs again, which HandleAppRequest does itself for a dead lobby.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using GooglePlayGames;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's social accounts. Facebook: login and logout (linking the account's id to the player on the server),
/// the player's name (socialName), profile pictures, multiplayer invites, and the app requests friends sent, shown
/// one at a time as invite popups. Google Play Games: sign-in, achievements and the exp leaderboard.
/// </summary>
public class SocialManager : Singleton<SocialManager>
{
    // GPGSIds lists no leaderboard and no unit achievements, so their ids are made here.
    private const string expLeaderboardID = "LEADERBOARD_ID_EXP";
    /// <summary>
    /// Joined with a unit's uniqueID: uniqueID 7 gives ACHIEVEMENT_ID_UNIT_7.
    /// </summary>
    private const string unitAchievementPrefix = "ACHIEVEMENT_ID_UNIT_";
    // The data of a multiplayer invite is this prefix and the room name; a challenge invite's data is its lobby id.
    private const string roomInvitePrefix = "room:";

    /// <summary>
    /// Its length bounds the areaIndex that ReportAreaAchievementProgress accepts; an out-of-range
    /// index reports nothing.
    /// </summary>
    private static readonly string[] areaAchievementIDs =
    {
        GPGSIds.achievement_complete_area_1,
        GPGSIds.achievement_complete_area_2,
        GPGSIds.achievement_complete_area_3,
        GPGSIds.achievement_complete_area_4,
        GPGSIds.achievement_complete_area_5
    };

    /// <summary>
    /// Filled asynchronously after login and emptied on logout; it stays empty while the name
    /// request is pending or if it failed.
    /// </summary>
    public string socialName = string.Empty;

    /// <summary>
    /// Requests parsed from /me/apprequests, taken in arrival order; each one is deleted on
    /// Facebook at the moment it is dequeued.
    /// </summary>
    private readonly Queue<FacebookRequest> appRequests = new Queue<FacebookRequest>();
    /// <summary>
    /// Once a picture has arrived, later AssignPicture calls for the same id reuse it without a
    /// Graph call.
    /// </summary>
    private readonly Dictionary<long, Sprite> pictures = new Dictionary<long, Sprite>();
    /// <summary>
    /// Set by OnAppRequests when anything is queued; Update consumes it once.
    /// </summary>
    private bool showAppRequests;

    public bool isSignedIn
    {
        // Asks Play Games each time rather than caching the sign-in result.
        get { return PlayGamesPlatform.Instance.IsAuthenticated(); }
    }

    void Start()
    {
        SignIn();
        // An already logged-in Facebook session is picked up once initialisation completes, with
        // no login dialog.
        FB.Init(delegate
        {
            if (FB.IsLoggedIn)
            {
                OnFacebookLoggedIn();
            }
        });
    }

    // The requests wait for a menu with popups.
    void Update()
    {
        if (showAppRequests && Singleton<PopupManager>.Instance != null)
        {
            // The flag is cleared before popping, so only the first request is popped here; the
            // rest wait for another PopNextAppRequest call.
            showAppRequests = false;
            PopNextAppRequest();
        }
    }

    #region Facebook

    public bool IsFBInitializedAndLogged()
    {
        return FB.IsInitialized && FB.IsLoggedIn;
    }

    public void LoginFacebook(Action callback)
    {
        if (!FB.IsInitialized)
        {
            // Without an initialised SDK the callback still runs, so callers carry on without a
            // login.
            callback();
            return;
        }

        // The flag stays true for the whole login dialog and is cleared first in the result
        // callback.
        Singleton<GameSettings>.Instance.isLoggingFB = true;
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, delegate (ILoginResult result)
        {
            Singleton<GameSettings>.Instance.isLoggingFB = false;
            if (FB.IsLoggedIn)
            {
                OnFacebookLoggedIn();
            }
            // Runs whether the login succeeded, failed or was cancelled.
            callback();
        });
    }

    public void LogoutFacebook(Action callback)
    {
        FB.LogOut();
        socialName = string.Empty;
        // Clears the name and the pending requests, but keeps the picture cache and
        // playerData.fbID.
        appRequests.Clear();
        callback();
    }

    public void AssignPicture(Image image, long fbID)
    {
        Sprite picture;
        // A cache hit sets the sprite at once. Otherwise the image keeps its current sprite until
        // the Graph reply arrives.
        if (pictures.TryGetValue(fbID, out picture))
        {
            SetPicture(image, picture);
            return;
        }

        // Ids of zero or below are never requested, and the image is left as it is.
        if (fbID <= 0 || !FB.IsInitialized)
        {
            return;
        }

        FB.API("/" + fbID + "/picture?type=square&width=128&height=128", HttpMethod.GET, delegate (IGraphResult result)
        {
            // An empty reply caches nothing, so the next call for this id asks again.
            if (result.Texture == null)
            {
                return;
            }
            picture = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2(0.5f, 0.5f));
            // Indexer assignment rather than Add, because two calls for the same uncached id can
            // both be in flight and both land here.
            pictures[fbID] = picture;
            SetPicture(image, picture);
        });
    }

    /// <summary>
    /// Sends friends an invite to the player's room. False when not logged in to Facebook.
    /// </summary>
    public bool InviteToMultiplayer(string roomName)
    {
        if (!IsFBInitializedAndLogged())
        {
            return false;
        }

        // The request's data is the prefix plus the room name, so room "abc" is sent as "room:abc"
        // and parsed back by the receiver's OnAppRequests.
        FB.AppRequest(ScriptLocalization.Get("mpInviteMessage"), null, roomInvitePrefix + roomName, ScriptLocalization.Get("mpInviteTitle"), delegate (IAppRequestResult result)
        {
            // The method has already returned true; a cancel or an error shows only in this log.
            Debug.Log("Multiplayer invite " + (result.Cancelled || result.Error != null ? "not sent" : "sent as " + result.RequestID));
        });
        return true;
    }

    /// <summary>
    /// Shows the next pending app request (each is deleted on Facebook once taken). A challenge invite is first
    /// checked with the server, which answers through HandleAppRequest.
    /// </summary>
    public void PopNextAppRequest()
    {
        if (appRequests.Count == 0)
        {
            return;
        }

        FacebookRequest request = appRequests.Dequeue();
        // The request is consumed on Facebook before any popup shows, even if the player then
        // dismisses it.
        FB.API("/" + request.requestID, HttpMethod.DELETE, null);

        if (request.isMultiplayerRequest)
        {
            // Room invites skip the server check and count as alive.
            HandleAppRequest(request, true);
        }
        else
        {
            Singleton<DatabaseHandler>.Instance.RequestLobbyAlive(request);
        }
    }

    public void HandleAppRequest(FacebookRequest fr, bool isLobbyActive)
    {
        if (!isLobbyActive)
        {
            // A dead lobby drops the request and moves straight to the next one, so several dead
            // invites are skipped in one pass.
            PopNextAppRequest();
        }
        else if (fr.isMultiplayerRequest)
        {
            Singleton<PopupManager>.Instance.ShowMultiplayerInvitePopup(fr);
        }
        else
        {
            Singleton<PopupManager>.Instance.ShowInviteChallengePopup(fr);
        }
    }

    private void OnFacebookLoggedIn()
    {
        // The server hears of the id only when it differs from playerData.fbID, as after logging
        // in with a different Facebook user.
        string id = AccessToken.CurrentAccessToken.UserId;
        if (Singleton<GameSettings>.Instance.playerData.fbID != id)
        {
            Singleton<GameSettings>.Instance.playerData.fbID = id;
            Singleton<DatabaseHandler>.Instance.RequestUpdateFBID(id);
        }

        FB.API("/me?fields=name", HttpMethod.GET, delegate (IGraphResult result)
        {
            if (result.Error == null)
            {
                // Only a successful reply sets the name; an error leaves the previous value.
                socialName = (string)result.ResultDictionary["name"];
            }
        });
        // Pending requests are fetched on every login, including the automatic one from Start.
        FB.API("/me/apprequests", HttpMethod.GET, OnAppRequests);
    }

    private void OnAppRequests(IGraphResult result)
    {
        if (result.Error != null)
        {
            return;
        }

        foreach (object entry in (List<object>)result.ResultDictionary["data"])
        {
            Dictionary<string, object> data = (Dictionary<string, object>)entry;
            Dictionary<string, object> from = (Dictionary<string, object>)data["from"];
            // A request without data gets an empty string, which parses as a challenge with
            // lobbyID 0.
            string content = data.ContainsKey("data") ? (string)data["data"] : string.Empty;

            FacebookRequest request = new FacebookRequest();
            request.requestID = (string)data["id"];
            request.sender.id = (string)from["id"];
            request.sender.name = (string)from["name"];
            DateTime.TryParse((string)data["created_time"], out request.created);
            // Creation time as a Windows file time: 100-nanosecond ticks since 1601, UTC.
            request.timestamp = request.created.ToFileTime();
            // "room:abc" becomes a room invite for abc, and "42" a challenge for lobby 42;
            // non-numeric text leaves lobbyID 0.
            request.isMultiplayerRequest = content.StartsWith(roomInvitePrefix);
            if (request.isMultiplayerRequest)
            {
                request.roomName = content.Substring(roomInvitePrefix.Length);
            }
            else
            {
                int.TryParse(content, out request.lobbyID);
            }
            appRequests.Enqueue(request);
        }

        // Raised whenever the queue holds anything, including requests left from an earlier fetch.
        showAppRequests = appRequests.Count > 0;
    }

    private static void SetPicture(Image image, Sprite picture)
    {
        if (image != null)
        {
            // Enabling the image lets one that starts hidden appear once its picture is set.
            image.sprite = picture;
            image.enabled = true;
        }
    }

    #endregion

    #region Google Play Games

    public void SignIn()
    {
        PlayGamesPlatform.Instance.Authenticate(delegate (bool success)
        {
            // Only the outcome is logged; ShowAchievements and ShowLeaderboard call this again
            // while signed out.
            Debug.Log("Google Play Games signed in: " + success);
        });
    }

    public void SignOut()
    {
        PlayGamesPlatform.Instance.SignOut();
    }

    public void ShowAchievements()
    {
        if (isSignedIn)
        {
            PlayGamesPlatform.Instance.ShowAchievementsUI();
        }
        else
        {
            // While signed out, a tap starts sign-in instead of opening the UI, and the player
            // must tap again afterwards.
            SignIn();
        }
    }

    public void ShowLeaderboard()
    {
        if (isSignedIn)
        {
            PlayGamesPlatform.Instance.ShowLeaderboardUI();
        }
        else
        {
            SignIn();
        }
    }

    public void ReportScoreProgress(int exp)
    {
        if (isSignedIn)
        {
            // Exp is the score; the null callback ignores the outcome.
            PlayGamesPlatform.Instance.ReportScore(exp, expLeaderboardID, null);
        }
    }

    /// <summary>
    /// areaIndex 0..4 is area 1..5. Once reported, the area goes into saveData.unlockedAreas and is not reported again.
    /// </summary>
    public void ReportAreaAchievementProgress(int areaIndex, int progress)
    {
        if (isSignedIn && areaIndex >= 0 && areaIndex < areaAchievementIDs.Length)
        {
            PlayGamesPlatform.Instance.ReportProgress(areaAchievementIDs[areaIndex], progress, delegate (bool success)
            {
                // Only a successful report of 100 or more records the area: index 2 appends 3.
                if (success && progress >= 100)
                {
                    SaveData sd = Singleton<GameSettings>.Instance.saveData;
                    sd.unlockedAreas = AddToList(sd.unlockedAreas, areaIndex + 1);
                }
            });
        }
    }

    /// <summary>
    /// Once reported, the unit goes into saveData.unlockedHeroes and is not reported again.
    /// </summary>
    public void ReportCharacterUnlockedAchievement(int uniqueID)
    {
        if (isSignedIn)
        {
            // Unit achievements are always reported as complete, at 100.
            PlayGamesPlatform.Instance.ReportProgress(unitAchievementPrefix + uniqueID, 100, delegate (bool success)
            {
                if (success)
                {
                    SaveData sd = Singleton<GameSettings>.Instance.saveData;
                    sd.unlockedHeroes = AddToList(sd.unlockedHeroes, uniqueID);
                }
            });
        }
    }

    private static string AddToList(string list, int id)
    {
        // Appends without looking for an existing entry: empty gives "5", and "1,3" gives "1,3,5".
        return string.IsNullOrEmpty(list) ? id.ToString() : list + "," + id;
    }

    #endregion
}
