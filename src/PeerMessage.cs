/*
 * Packs one peer game message into a compact byte layout chosen by its first byte, and rebuilds it
 * on the receiving side. Serialize writes only what the type needs: player state (1), a named
 * object's position (2), an action with text (3) or a two-byte level message (4). Deserialize
 * checks the length expected for that layout before setting isValid. A wrong length or unknown
 * type returns constructor defaults with isValid false. Floats go through BitConverter in host
 * byte order, which both peers must share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// This entity is used for serialization purpovses for sending and receiving data to and from peer.
/// It is highly recommended that the same code is used for all platforms that communicate with each other.
/// </summary>
[System.Serializable]
public class PeerMessage
{
    /// <summary>
    /// First byte on the wire; it selects the layout in both Serialize and Deserialize.
    /// </summary>
    public byte messageType;
    /// <summary>
    /// Only x and y are sent; z comes back as zero.
    /// </summary>
    public Vector3 peerPosition;
    public Vector2 peerSpeed;
    public float peerScaleX;
    public bool isPeerGrounded;

    public ActionMessage actionMessage;
    public LevelMessage levelMessage;
    public MovingObjectMessage objectMessage;

    public float Time;

    /// <summary>
    /// Not serialized; set by Deserialize once the length check for the type passes.
    /// </summary>
    public bool isValid;

    /// <summary>
    /// Nested messages start with empty values, so they are never null even when the type does not
    /// carry them.
    /// </summary>
    public PeerMessage(byte MessageType)
    {
        this.messageType = MessageType;
        this.peerPosition = new Vector3();
        this.peerSpeed = new Vector2();
        this.actionMessage = new ActionMessage(0, string.Empty);
        this.levelMessage = new LevelMessage(0, 0);
        this.objectMessage = new MovingObjectMessage(string.Empty, Vector3.zero);
        this.Time = 0;
    }
    /// <summary>
    /// Serialization for the data
    /// </summary>
    /// <returns></returns>
    public byte[] Serialize()
    {
        // Only the starting capacity of the list; the real size comes from what is added below.
        int arrayLength = 21;
        byte[] objNameArray = new byte[0];

        byte[] actionArray = new byte[0];

        if (this.messageType == 2)
        {
            arrayLength = 14;
            objNameArray = System.Text.Encoding.UTF8.GetBytes(this.objectMessage.Name);
            arrayLength += objNameArray.Length;
        }

        if (this.messageType == 3 || this.messageType == 4)
        {
            arrayLength = 1 + 1 + 1;
        }

        if (this.messageType == 3)
        {
            actionArray = System.Text.Encoding.UTF8.GetBytes(this.actionMessage.message);
            arrayLength += actionArray.Length;
        }

        List<byte> _array = new List<byte>(arrayLength);

        _array.Add(this.messageType);

        // Type 1 layout, 26 bytes: the type, five floats at offsets 1, 5, 9, 13 and 17, a bool
        // byte at 21 and the time float at 22.
        if (this.messageType == 1)
        {
            _array.AddRange(System.BitConverter.GetBytes(this.peerPosition.x));
            _array.AddRange(System.BitConverter.GetBytes(this.peerPosition.y));
            _array.AddRange(System.BitConverter.GetBytes(this.peerSpeed.x));
            _array.AddRange(System.BitConverter.GetBytes(this.peerSpeed.y));
            _array.AddRange(System.BitConverter.GetBytes(this.peerScaleX));
            _array.AddRange(System.BitConverter.GetBytes(this.isPeerGrounded));
            _array.AddRange(System.BitConverter.GetBytes(this.Time));
        }

        if (this.messageType == 2)
        {
            // Type 2 layout: type, name length, position x at 2, y at 6, then the UTF-8 name from
            // 10. The length takes one byte, so it holds 0 to 255.
            _array.Add((byte)(objNameArray.Length));
            _array.AddRange(System.BitConverter.GetBytes(this.objectMessage.Position.x));
            _array.AddRange(System.BitConverter.GetBytes(this.objectMessage.Position.y));
            _array.AddRange(objNameArray);
        }

        if (this.messageType == 3)
        {
            // Type 3 layout: type, text length, action type, then the UTF-8 text from offset 3.
            _array.Add((byte)(actionArray.Length));
            _array.Add(actionMessage.messagetype);
            _array.AddRange(actionArray);
        }

        // Type 4 is always 3 bytes: type, level messagetype and level message.
        if (this.messageType == 4)
        {
            _array.Add(levelMessage.messagetype);
            _array.Add(levelMessage.message);
        }

        return _array.ToArray();
    }

    /// <summary>
    /// Deserialize a set of bytes
    /// </summary>
    /// <param name="source">The byte set</param>
    /// <returns>The deserialized entity</returns>
    public static PeerMessage Deserialize(byte[] source)
    {
        // An empty array throws here, before any length check.
        PeerMessage message = new PeerMessage(source[0]);

        switch (message.messageType)
        {
            // read player info
            case 1:
                {
                    // Any other length leaves isValid false and keeps the default fields.
                    if (source.Length != 26)
                    {
                        break;
                    }

                    message.isValid = true;

                    message.peerPosition.x = System.BitConverter.ToSingle(source, 1);
                    message.peerPosition.y = System.BitConverter.ToSingle(source, 5);

                    message.peerSpeed.x = System.BitConverter.ToSingle(source, 9);
                    message.peerSpeed.y = System.BitConverter.ToSingle(source, 13);

                    message.peerScaleX = System.BitConverter.ToSingle(source, 17);
                    message.isPeerGrounded = System.BitConverter.ToBoolean(source, 21);

                    message.Time = System.BitConverter.ToSingle(source, 22);
                    break;
                }

            // read synchronizable obstacle
            case 2:
                {
                    // Checks the fixed header, then the header plus the declared name length.
                    // Example: a 3-byte name needs at least 13 bytes; extra trailing bytes are
                    // accepted.
                    if (source.Length < 10 || source.Length < 10 + source[1])
                    {
                        break;
                    }

                    message.isValid = true;

                    byte[] nameArray = new byte[source[1]];
                    Array.Copy(source, 10, nameArray, 0, source[1]);

                    // The position is rebuilt with z set to zero.
                    message.objectMessage = new MovingObjectMessage(System.Text.Encoding.UTF8.GetString(nameArray),
                        new Vector3(System.BitConverter.ToSingle(source, 2), System.BitConverter.ToSingle(source, 6)));
                    break;
                }

            // read action event:
            case 3:
                {
                    // Same pattern as type 2: three header bytes plus the declared text length.
                    if (source.Length < 3 || source.Length < 3 + source[1])
                    {
                        break;
                    }
                    message.isValid = true;
                    byte[] payload = new byte[source[1]];
                    Array.Copy(source, 3, payload, 0, source[1]);
                    message.actionMessage = new ActionMessage(source[2], System.Text.Encoding.UTF8.GetString(payload));
                    break;
                }
            case 4:
                {
                    if (source.Length != 3)
                    {
                        break;
                    }
                    message.isValid = true;
                    message.levelMessage = new LevelMessage(source[1], source[2]);
                    break;
                }
        }

        return message;
    }
}

[System.Serializable]
public class MovingObjectMessage
{
    public string Name;
    public Vector3 Position;

    public MovingObjectMessage(string name, Vector3 position)
    {
        this.Name = name;
        this.Position = position;
    }
}
[System.Serializable]
public class ActionMessage
{
    public byte messagetype;
    /// <summary>
    /// Has to be set on both sides 
    /// </summary>
    public string message = string.Empty;
    public ActionMessage(byte messageType, string message)
    {
        this.messagetype = messageType;
        this.message = message;
    }
}
[System.Serializable]
public class LevelMessage
{
    public byte messagetype;
    public byte message;
    public LevelMessage(byte messageType, byte message)
    {
        this.messagetype = messageType;
        this.message = message;
    }
}
