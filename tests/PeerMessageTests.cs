/*
 * Checks that PeerMessage serialization round-trips each of message types 1 to 4 with their
 * payloads. It also checks that buffers starting with a valid type byte but the wrong length
 * deserialize with isValid false.
 */
using UnityEngine;
using Xunit;

public class PeerMessageTests
{
    private static PeerMessage RoundTrip(PeerMessage message)
    {
        // Serializes, deserializes, and checks validity and type before the caller compares the
        // payload.
        PeerMessage back = PeerMessage.Deserialize(message.Serialize());
        Assert.True(back.isValid);
        Assert.Equal(message.messageType, back.messageType);
        return back;
    }

    [Fact]
    public void EachTypeComesBackAsItWent()
    {
        PeerMessage player = new PeerMessage(1) { peerPosition = new Vector3(1.5f, -2), peerSpeed = new Vector2 { x = 3, y = 4 }, peerScaleX = -1, isPeerGrounded = true, Time = 9.25f };
        PeerMessage back = RoundTrip(player);
        // The values 1.5 and 9.25 are exact in binary floating point, so the tuple is compared by
        // exact equality.
        Assert.Equal((1.5f, -2f, 3f, 4f, -1f, true, 9.25f), (back.peerPosition.x, back.peerPosition.y, back.peerSpeed.x, back.peerSpeed.y, back.peerScaleX, back.isPeerGrounded, back.Time));

        back = RoundTrip(new PeerMessage(2) { objectMessage = new MovingObjectMessage("Platform_3", new Vector3(5, 6)) });
        Assert.Equal(("Platform_3", 5f, 6f), (back.objectMessage.Name, back.objectMessage.Position.x, back.objectMessage.Position.y));

        back = RoundTrip(new PeerMessage(3) { actionMessage = new ActionMessage(1, "Pushover_1") });
        Assert.Equal(((byte)1, "Pushover_1"), (back.actionMessage.messagetype, back.actionMessage.message));

        back = RoundTrip(new PeerMessage(4) { levelMessage = new LevelMessage(2, 7) });
        Assert.Equal(((byte)2, (byte)7), (back.levelMessage.messagetype, back.levelMessage.message));
    }

    [Fact]
    public void AMessageOfTheWrongLengthIsNotValid()
    {
        // The first byte selects the type, and the bytes after it are too few or too many for that
        // type.
        Assert.False(PeerMessage.Deserialize(new byte[] { 1, 0, 0, 0, 0 }).isValid);
        Assert.False(PeerMessage.Deserialize(new byte[] { 2, 0, 0, 0, 0 }).isValid);
        Assert.False(PeerMessage.Deserialize(new byte[] { 3, 0 }).isValid);
        Assert.False(PeerMessage.Deserialize(new byte[] { 4, 0, 0, 0 }).isValid);
    }
}
