// Stand-in for Photon (PUN classic), the game's server: rooms live in a list in this process,
// a sent event is printed and kept in sentEvents, and the host hands in the other player's events through OnEventCall.
using System;
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }
}

public class RoomOptions
{
    public byte maxPlayers;
    public bool isVisible = true;
    public Hashtable customRoomProperties = new Hashtable();
    public string[] customRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
    public static TypedLobby Default = new TypedLobby();
}

public class RaiseEventOptions
{
}

public class Room
{
    public string name;
    public RoomOptions options;
    public int playerCount;
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    public static string gameVersion;
    public static string playerName = string.Empty;
    public static Room room;
    public static EventCallback OnEventCall;
    public static List<object> sentEvents = new List<object>();
    private static List<Room> rooms = new List<Room>();

    public static bool ConnectUsingSettings(string version)
    {
        gameVersion = version;
        return true;
    }

    // Joins an open room whose properties hold the expected ones; false where there is none
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        Room found = rooms.FirstOrDefault(a => a.options.isVisible && a.playerCount < a.options.maxPlayers
            && (expectedMaxPlayers == 0 || a.options.maxPlayers == expectedMaxPlayers)
            && expectedCustomRoomProperties.All(p => a.options.customRoomProperties.TryGetValue(p.Key, out object value) && value.Equals(p.Value)));

        if (found == null)
        {
            return false;
        }

        found.playerCount++;
        room = found;
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        room = new Room { name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, options = roomOptions, playerCount = 1 };
        rooms.Add(room);
        return true;
    }

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        sentEvents.Add(eventContent);
        Console.WriteLine("Photon event " + eventCode + " sent: " + (eventContent is byte[] bytes ? BitConverter.ToString(bytes) : eventContent));
        return true;
    }
}
