// The start: does Unity's part and no more. It builds the scenes the scripts expect, runs frames,
// and stands in for the player's taps, the contact on a plate and the other player's messages.
using System;
using System.Linq;
using System.Threading;
using MoreMountains.CorgiEngine;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The boot scene's updater object; RunBootScene stops looping once it has been made inactive,
    /// and the tests read its progress bar through this field.
    /// </summary>
    public static GameObject Updater;
    /// <summary>
    /// Four level buttons whose array index equals their levelId, so Main can pick a button
    /// straight from the level argument.
    /// </summary>
    public static LevelButton[] Buttons;

    public static void Main(string[] args)
    {
        // Set before anything is built, because the files the boot scene reads and writes live
        // under this folder (the tests find levels/, update.data and user.data there); args[0] is
        // required.
        Application.persistentDataPath = args[0];

        BuildBootScene();
        RunBootScene();

        // Any alert, such as the connection error the tests look for, ends the run here, since the
        // menu and rooms would have nothing to work with.
        if (NPBinding.UI.alerts.Count > 0)
        {
            return;
        }

        // A button is hidden when UserGameData has no entry at its levelId, so with two levels
        // buttons 2 and 3 print "hidden".
        foreach (LevelButton button in Buttons)
        {
            Console.WriteLine("Level button " + button.levelId + ": " + (button.gameObject.activeSelf ? button.Text.text + ", " + button.ScoreText.text : "hidden"));
        }

        Console.WriteLine("Player: " + PhotonNetwork.playerName);

        // The level argument must be 0 to 3, the indexes of Buttons; any other value throws before
        // a room is made.
        int level = args.Length > 1 ? int.Parse(args[1]) : 0;
        // Invoking onClick stands for a tap; as the tests show, a tap leaves PhotonNetwork.room
        // set to a room for that level, which the next lines read.
        Buttons[level].GetComponent<Button>().onClick.Invoke();

        Room room = PhotonNetwork.room;
        Console.WriteLine("Room " + room.name + ": l = " + room.options.customRoomProperties["l"] + ", players " + room.playerCount);

        // The level is built only after the room is joined; its GameManager's Awake sets
        // GameManager.Instance as it is added.
        BuildLevel();
        // One frame runs Start on every new component before the first step changes any contact.
        PlayerLoop.Frame(1f / 60);
        // Setting touching stands for the player on the plate; Step then runs 60 frames and prints
        // what the doors and plates did.
        Step("Standing on Pushover_1", () => GameObject.Find("Pushover_1").GetComponent<BoxCollider2D>().touching = true);
        Step("Stepping off Pushover_1", () => GameObject.Find("Pushover_1").GetComponent<BoxCollider2D>().touching = false);

        // Type 3 with action 1 is the message OnEvent turns into Pushover_2's Activated; the name
        // must match an active object, because OnEvent looks it up with GameObject.Find.
        PeerMessage pushed = new PeerMessage(3);
        pushed.actionMessage = new ActionMessage(1, "Pushover_2");
        // MultiplayerHandler's Awake set OnEventCall to its OnEvent, so this call delivers the
        // bytes as if sender 2 had sent them.
        Step("The other player pushes Pushover_2", () => PhotonNetwork.OnEventCall(3, pushed.Serialize(), 2));
    }

    // The boot scene: the level menu's handler, the updater with its progress bar, and a row of level buttons
    public static void BuildBootScene()
    {
        new GameObject("MultiplayerHandler").AddComponent<MultiplayerHandler>();

        Updater = new GameObject("GameUpdater");
        // The progress bar is assigned after AddComponent has already run GameUpdater's Awake, so
        // Awake sees it as null and only Start or later can use it.
        Updater.AddComponent<GameUpdater>().progressBar = new GameObject("ProgressBar").AddComponent<ProgressBar.ProgressRadialBehaviour>();

        // Each button gets two Text components; GetComponent<Text> would return only the first, so
        // the Text and ScoreText fields are what keep them apart.
        Buttons = Enumerable.Range(0, 4).Select(i =>
        {
            GameObject buttonObject = new GameObject("LevelButton_" + i);
            buttonObject.AddComponent<Button>();
            LevelButton button = buttonObject.AddComponent<LevelButton>();
            button.levelId = i;
            button.Text = buttonObject.AddComponent<Text>();
            button.ScoreText = buttonObject.AddComponent<Text>();
            return button;
        }).ToArray();

        MultiplayerHandler.Instance.LevelButtons = Buttons;
    }

    // About 60 frames a second until the updater hides itself or the alert shows
    public static void RunBootScene()
    {
        // At most 60 * 30 = 1800 frames of 1/60 s, about 30 seconds. The sleep gives WWW downloads
        // real time to finish, because Frame only checks isDone and never waits.
        for (int frame = 0; frame < 60 * 30 && Updater.activeSelf && NPBinding.UI.alerts.Count == 0; frame++)
        {
            PlayerLoop.Frame(1f / 60);
            Thread.Sleep(16);
        }
    }

    // The level: doors Door_1 and Door_2 with their markers two units up, and plates Pushover_1 and Pushover_2
    public static void BuildLevel()
    {
        new GameObject("GameManager").AddComponent<GameManager>();

        for (int i = 1; i <= 2; i++)
        {
            GameObject door = new GameObject("Door_" + i);
            // The doors stand at x = 4 and x = 8, and each marker sits at the same x with y = 2.
            door.transform.position = new Vector3(i * 4, 0);
            new GameObject("Door_" + i + "_Active").transform.position = new Vector3(i * 4, 2);

            TriggerableBlockController block = door.AddComponent<TriggerableBlockController>();
            // The sprite names are what Step prints, so the output reads DoorOpen or DoorClosed.
            block.activeSprite = new Sprite { name = "DoorOpen" };
            block.passiveSprite = new Sprite { name = "DoorClosed" };

            // The renderer must be the door's first child because Step reads it with GetChild(0);
            // it starts with the closed sprite.
            GameObject doorSprite = new GameObject("Sprite");
            doorSprite.transform.parent = door.transform;
            doorSprite.AddComponent<SpriteRenderer>().sprite = block.passiveSprite;

            GameObject plate = new GameObject("Pushover_" + i);
            Animation animation = plate.AddComponent<Animation>();
            // The clip field stays null until something assigns it, so Step prints an empty clip
            // name for a plate that has not been played.
            animation.AddClip(new AnimationClip(), "Pushed");
            animation.AddClip(new AnimationClip(), "UnPushed");
            plate.AddComponent<BoxCollider2D>();
            plate.AddComponent<PushoverController>();
        }
    }

    /// <summary>
    /// Clears sentEvents so that only this step's events are printed. It then runs the action,
    /// plays 60 frames (about one second) and prints each door's position and sprite and each
    /// plate's clip.
    /// </summary>
    static void Step(string title, Action action)
    {
        PhotonNetwork.sentEvents.Clear();
        action();

        for (int frame = 0; frame < 60; frame++)
        {
            PlayerLoop.Frame(1f / 60);
            Thread.Sleep(16);
        }

        Console.WriteLine(title + ":");

        for (int i = 1; i <= 2; i++)
        {
            GameObject door = GameObject.Find("Door_" + i);
            Animation plate = GameObject.Find("Pushover_" + i).GetComponent<Animation>();
            Console.WriteLine("  Door_" + i + " at " + door.transform.position + ", " + door.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite.name
                + "; Pushover_" + i + " plays " + plate.clip?.name);
        }

        // foreach casts every entry to byte[]; an entry of any other type throws
        // InvalidCastException.
        foreach (byte[] sent in PhotonNetwork.sentEvents)
        {
            PeerMessage message = PeerMessage.Deserialize(sent);
            Console.WriteLine("  sent: type " + message.messageType + ", " + message.actionMessage.message + " " + message.actionMessage.messagetype);
        }
    }
}
