/*
 * Runs the boot scene against a local GameServer and a fresh temporary persistentDataPath. It
 * checks the downloaded files, the requests made, the saved scores, the menu buttons, alerts,
 * sign-in and room creation. xUnit creates a new instance for each test, so the constructor's
 * clearing of alerts and PlayerLoop and the server disposal in Dispose surround every test. Static
 * state in the stubs, such as PhotonNetwork's rooms and the map manager singleton, is not reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootScreenTests : IDisposable
{
    private GameServer server = new GameServer();
    /// <summary>
    /// A new temporary folder for each test, so no level files or user data carry over from another
    /// test.
    /// </summary>
    private string data = Directory.CreateTempSubdirectory().FullName;

    public BootScreenTests()
    {
        Application.persistentDataPath = data;
        NPBinding.UI.alerts.Clear();
        PlayerLoop.Clear();
    }

    public void Dispose()
    {
        server.Dispose();
    }

    private void Boot()
    {
        // Clearing first drops the previous boot's objects, so GameObject.Find and Frame see only
        // the new updater and buttons.
        PlayerLoop.Clear();
        Program.BuildBootScene();
        Program.RunBootScene();
    }

    private List<LevelData> ReadUserData()
    {
        using (FileStream stream = File.OpenRead(Path.Combine(data, "user.data")))
        {
            // user.data holds the scores as a BinaryFormatter-serialized List<LevelData>.
            return (List<LevelData>)new BinaryFormatter().Deserialize(stream);
        }
    }

    private void WriteUserData(object userData)
    {
        using (FileStream stream = File.Create(Path.Combine(data, "user.data")))
        {
            new BinaryFormatter().Serialize(stream, userData);
        }
    }

    private string[] Scores()
    {
        return ReadUserData().Select(a => a.levelName + " " + a.score + " " + a.isCompleted).ToArray();
    }

    [Fact]
    public void FirstStartDownloadsEveryLevelAndShowsTheMenu()
    {
        server.SetLevels("Meadow|1", "Caves|2");

        Boot();

        Assert.Equal("map Meadow", File.ReadAllText(Path.Combine(data, "levels", "Meadow")));
        Assert.Equal("map Caves", File.ReadAllText(Path.Combine(data, "levels", "Caves")));
        Assert.Equal("Meadow|1\nCaves|2", File.ReadAllText(Path.Combine(data, "update.data")));
        Assert.Equal(new[] { "Meadow", "Caves" }, MultiplayerHandler.Instance.LevelFiles);
        // New levels start with score 0 and not completed, and a button shows its score as "Score:
        // 0".
        Assert.Equal(new[] { "Meadow 0 False", "Caves 0 False" }, Scores());
        Assert.Equal("Caves", Program.Buttons[1].Text.text);
        Assert.Equal("Score: 0", Program.Buttons[1].ScoreText.text);
        Assert.False(Program.Buttons[2].gameObject.activeSelf);
        Assert.Equal("map Caves", SME.Singleton<SnappyMapEditor>.Instance.mapManager.maps["Caves"]);
        // 100 is the highest value the progress bar holds, since its setter clamps to 0..100.
        Assert.Equal(100, Program.Updater.GetComponent<GameUpdater>().progressBar.Value);
        Assert.False(Program.Updater.activeSelf);
        Assert.Empty(NPBinding.UI.alerts);
    }

    [Fact]
    public void LaterStartsDownloadOnlyWhatIsNewAndKeepTheScores()
    {
        server.SetLevels("Meadow|1", "Caves|2");
        Boot();
        List<LevelData> userData = ReadUserData();
        userData[0].score = 7;
        WriteUserData(userData);
        // Clearing the request log lets the next assertion check that the second start fetched
        // only the update list and the one new file, Tower.
        server.Requested.Clear();

        server.SetLevels("Meadow|1", "Caves|2", "Tower|3");
        Boot();

        Assert.Equal(new[] { "/gameadmin/updates.php", "/gameadmin/gamefiles/Tower" }, server.Requested);
        Assert.Equal(new[] { "Meadow 7 False", "Caves 0 False", "Tower 0 False" }, Scores());
        Assert.Equal("Score: 7", Program.Buttons[0].ScoreText.text);

        // A level dropped from the list leaves the user data; when Caves returns it starts again
        // at score 0, while Meadow keeps its 7 throughout.
        server.SetLevels("Meadow|1", "Tower|3");
        Boot();

        Assert.Equal(new[] { "Meadow 7 False", "Tower 0 False" }, Scores());

        server.SetLevels("Meadow|1", "Caves|2");
        Boot();

        Assert.Equal(new[] { "Meadow 7 False", "Caves 0 False" }, Scores());
    }

    [Fact]
    public void AFailedDownloadIsTriedAgainAtTheNextStart()
    {
        server.SetLevels("Meadow|1", "Caves|2");
        // Deleting the file on the server makes this one download fail; the second boot passes
        // only if Caves is requested again.
        File.Delete(Path.Combine(server.Root, "gameadmin", "gamefiles", "Caves"));
        Boot();

        Assert.False(File.Exists(Path.Combine(data, "levels", "Caves")));

        server.SetLevels("Meadow|1", "Caves|2");
        Boot();

        Assert.Equal("map Caves", File.ReadAllText(Path.Combine(data, "levels", "Caves")));
    }

    [Fact]
    public void ALevelNameOutsideTheLevelsFolderIsNotWritten()
    {
        // "../Escaped" would leave the levels folder and land directly in the data folder, which
        // the test checks stays empty, while Meadow is still written.
        server.SetLevels("../Escaped|1", "Meadow|2");

        Boot();

        Assert.False(File.Exists(Path.Combine(data, "Escaped")));
        Assert.True(File.Exists(Path.Combine(data, "levels", "Meadow")));
    }

    [Fact]
    public void AUserDataOfAnotherTypeIsRefused()
    {
        server.SetLevels("Meadow|1");
        WriteUserData(new List<string> { "Meadow" });

        // A user.data holding another type stops the boot with SerializationException and leaves
        // UserGameData null.
        Assert.Throws<SerializationException>(Boot);
        Assert.Null(MultiplayerHandler.Instance.UserGameData);
    }

    [Fact]
    public void WithTheServerOutOfReachTheAlertShowsOnceAfterTenSeconds()
    {
        server.Dispose();
        Program.BuildBootScene();

        // Each frame is one second of deltaTime and no real wait: the alert must be absent through
        // the 11th frame and present exactly once from the 12th to the 15th.
        for (int second = 0; second < 15; second++)
        {
            PlayerLoop.Frame(1);
            Assert.Equal(second < 11 ? 0 : 1, NPBinding.UI.alerts.Count(a => a == "Connection Error"));
        }
    }

    [Fact]
    public void SigningInConnectsPhotonUnderTheUsersName()
    {
        int raised = 0;
        Action count = () => raised++;
        PhotonNetwork.gameVersion = null;
        PhotonNetwork.playerName = string.Empty;
        // The handler is attached before building and removed right after, so raised counts only
        // this build. No frame runs, so sign-in and the Photon connection happen inside the Awake
        // calls of BuildBootScene.
        PhotonHelper.OnSocialAuthentication += count;

        Program.BuildBootScene();
        PhotonHelper.OnSocialAuthentication -= count;

        Assert.IsType<PlayGamesPlatform>(Social.Active);
        Assert.Equal("1.2.2", PhotonNetwork.gameVersion);
        Assert.Equal(Environment.UserName, PhotonNetwork.playerName);
        Assert.Equal(1, raised);
    }

    [Fact]
    public void TappingALevelMakesARoomForItThenJoinsIt()
    {
        Program.BuildBootScene();
        // One frame runs each behaviour's Start before the tap.
        PlayerLoop.Frame(1f / 60);
        Button button = Program.Buttons[3].GetComponent<Button>();

        button.onClick.Invoke();

        Room room = PhotonNetwork.room;
        // Button 3 gives "l" = 3 in a visible room for two players, with "l" listed for the lobby;
        // JoinRandomRoom matches rooms on this property.
        Assert.Equal(3, room.options.customRoomProperties["l"]);
        Assert.Equal(2, room.options.maxPlayers);
        Assert.True(room.options.isVisible);
        Assert.Equal(new[] { "l" }, room.options.customRoomPropertiesForLobby);
        Assert.Equal(1, room.playerCount);

        // The second tap finds the open room with "l" = 3 and joins it instead of creating
        // another.
        button.onClick.Invoke();

        Assert.Same(room, PhotonNetwork.room);
        Assert.Equal(2, room.playerCount);
    }
}
