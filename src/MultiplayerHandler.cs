/*
 * Connects the level menu to Photon. Awake sets the static Instance, creates a PhotonHelper and
 * routes incoming Photon events to OnEvent. UpdateComplete fills the level buttons from
 * UserGameData. PlayLevel joins a room for the level or creates one. Lever changes go out as type
 * 3 messages and arrive as calls on the named PushoverController.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerHandler : MonoBehaviour
{
    public static MultiplayerHandler Instance;

    public List<string> LevelFiles = new List<string>();
    public List<LevelData> UserGameData;

    public LevelButton[] LevelButtons;

    private PhotonHelper photonHelper;

    void Awake()
    {
        Instance = this;

        photonHelper = new PhotonHelper();
        PhotonNetwork.OnEventCall = OnEvent;
    }

    // Shows the level menu: one button a level, the rest hidden
    public void UpdateComplete()
    {
        foreach (LevelButton button in LevelButtons)
        {
            if (button.levelId < UserGameData.Count)
            {
                LevelData level = UserGameData[button.levelId];
                button.SetText(level.levelName, level.score.ToString());
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }
    }

    public void PlayLevel(int levelId)
    {
        // If no open room exists for the level, one is created; in the tests the second tap on the
        // same level joins that room and raises its player count to 2.
        if (!photonHelper.JoinRandomRoom(levelId))
        {
            photonHelper.CreateRoom(levelId);
        }
    }

    // Tells the other player that a lever was pushed (1) or left (0)
    public void SendLeverMessage(string leverName, byte messagetype)
    {
        PeerMessage message = new PeerMessage(3);
        message.actionMessage = new ActionMessage(messagetype, leverName);

        PhotonNetwork.RaiseEvent(message.messageType, message.Serialize(), true, null);
    }

    private void OnEvent(byte eventCode, object content, int senderId)
    {
        PeerMessage message = PeerMessage.Deserialize((byte[])content);

        if (message.isValid && message.messageType == 3)
        {
            // GameObject.Find gives null for a missing or inactive object, and calling
            // GetComponent on that null throws.
            PushoverController pushover = GameObject.Find(message.actionMessage.message).GetComponent<PushoverController>();

            if (message.actionMessage.messagetype == 1)
            {
                pushover.Activated(false, false);
            }
            else
            {
                pushover.Deactivated(false, false);
            }
        }
    }
}
