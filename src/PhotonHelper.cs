/*
 * Sets up Google Play Games as the social platform, connects to Photon and matches two-player
 * rooms by level number. The constructor does all setup. JoinRandomRoom and CreateRoom key rooms
 * on the custom property "l", and the player name comes from the social user once sign-in
 * succeeds.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using MoreMountains.CorgiEngine;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonHelper
{
    public PhotonHelper()
    {
        // configure google client
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        // initialize google play
        PlayGamesPlatform.InitializeInstance(config);
        // activate the google play
        PlayGamesPlatform.Activate();

        PhotonNetwork.ConnectUsingSettings("1.2.2");

        // Play Games is activated first so that Social.localUser refers to the Play Games user.
        Social.localUser.Authenticate(ProcessAuthentication);
    }
    public static event System.Action OnSocialAuthentication = () => { };

    public bool JoinRandomRoom(int level)
    {
        Hashtable expectedProperties = new Hashtable() 
        {
            {"l", level}
        };
        return PhotonNetwork.JoinRandomRoom(expectedProperties, 2);
    }

    public bool CreateRoom(int level)
    {
        RoomOptions roomOptions = new RoomOptions()
        {
            maxPlayers = 2,
            isVisible = true
            
        };
        roomOptions.customRoomProperties = new Hashtable() 
        {
            {"l", level}
        };
        // Listing "l" for the lobby is what lets JoinRandomRoom filter on it; the empty room name
        // lets the server assign one.
        roomOptions.customRoomPropertiesForLobby = new string[] { "l" };

        return PhotonNetwork.CreateRoom(string.Empty, roomOptions, TypedLobby.Default);
    }

    private void ProcessAuthentication(bool success)
    {
        if (success && OnSocialAuthentication != null)
        {
            PhotonNetwork.playerName = Social.localUser.userName;
            OnSocialAuthentication();
        }
    }

    void Update()
    {
    }
}
