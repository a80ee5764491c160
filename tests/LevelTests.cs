/*
 * Builds a level, steps it frame by frame at 60 frames a second and checks how pressure plates
 * move their doors, play their animations and send network events. The constructor rebuilds the
 * level for each test: it clears PlayerLoop, adds the MultiplayerHandler, builds the level and
 * runs one frame. It then empties sentEvents so Sent shows only what the test caused. Receive
 * feeds in a message as if the other player had sent it.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Xunit;

public class LevelTests
{
    public LevelTests()
    {
        PlayerLoop.Clear();
        new GameObject("MultiplayerHandler").AddComponent<MultiplayerHandler>();
        Program.BuildLevel();
        PlayerLoop.Frame(1f / 60);
        PhotonNetwork.sentEvents.Clear();
    }

    private static void Frames(int count)
    {
        for (int frame = 0; frame < count; frame++)
        {
            PlayerLoop.Frame(1f / 60);
        }
    }

    // Whether door i stands at its marker (opened) or where it began (closed), and its sprite
    private static string Door(int i, bool opened)
    {
        GameObject door = GameObject.Find("Door_" + i);
        // Door i is expected at x = i * 4, with y 2 when open and 0 when closed. Door(2, false)
        // checks (8, 0) within 0.001, giving for example "True DoorClosed".
        bool near = Vector3.Distance(door.transform.position, new Vector3(i * 4, opened ? 2 : 0)) < 0.001f;
        return near + " " + door.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite.name;
    }

    private static bool Plays(int i, string clip)
    {
        return GameObject.Find("Pushover_" + i).GetComponent<Animation>().IsPlaying(clip);
    }

    private static string[] Sent()
    {
        // Each sent event is decoded and shown as "type actionType name". For example, pressing
        // plate 1 gives "3 1 Pushover_1".
        return PhotonNetwork.sentEvents.Select(a => PeerMessage.Deserialize((byte[])a))
                                       .Select(a => a.messageType + " " + a.actionMessage.messagetype + " " + a.actionMessage.message).ToArray();
    }

    private static void Receive(string plate, byte messagetype)
    {
        // Type 3 carries an action. In the tests, 1 presses a plate and 0 releases it.
        PeerMessage message = new PeerMessage(3);
        message.actionMessage = new ActionMessage(messagetype, plate);
        PhotonNetwork.OnEventCall(3, message.Serialize(), 2);
    }

    [Fact]
    public void StandingOnAPlateOpensItsDoorUntilSixFramesAfterItIsLeft()
    {
        BoxCollider2D plate = GameObject.Find("Pushover_1").GetComponent<BoxCollider2D>();

        plate.touching = true;
        Frames(60);

        Assert.Equal("True DoorOpen", Door(1, true));
        Assert.Equal("True DoorClosed", Door(2, false));
        Assert.True(Plays(1, "Pushed"));
        Assert.Equal(new[] { "3 1 Pushover_1" }, Sent());

        plate.touching = false;
        // Five frames after leaving the plate it still counts as pressed and nothing more is sent.
        Frames(5);

        Assert.True(Plays(1, "Pushed"));
        Assert.Single(Sent());

        Frames(60);

        Assert.Equal("True DoorClosed", Door(1, false));
        Assert.True(Plays(1, "UnPushed"));
        Assert.Equal(new[] { "3 1 Pushover_1", "3 0 Pushover_1" }, Sent());
    }

    [Fact]
    public void TheOtherPlayersMessageMovesThePlateAndDoorWithoutSendingBack()
    {
        Receive("Pushover_2", 1);
        Frames(60);

        Assert.Equal("True DoorOpen", Door(2, true));
        Assert.Equal("True DoorClosed", Door(1, false));
        Assert.True(Plays(2, "Pushed"));

        Receive("Pushover_2", 0);
        Frames(60);

        Assert.Equal("True DoorClosed", Door(2, false));
        Assert.True(Plays(2, "UnPushed"));
        // Plates moved by received messages send nothing back.
        Assert.Empty(Sent());
    }
}
