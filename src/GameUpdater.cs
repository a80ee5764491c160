/*
 * Brings the local level files in line with a server manifest at startup, then rebuilds the saved
 * per-level progress list to match. Start runs as a coroutine. It fetches the manifest and
 * downloads the level named on each new or changed line through DownloadLevelFile. It stores the
 * manifest only if every download succeeded, then hands the level names to MultiplayerHandler
 * before hiding this object. The hasDownloadFailed flag is the only channel from downloads back to
 * Start, and Update shows a single connection alert when the manifest is late.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class GameUpdater : MonoBehaviour
{
    /// <summary>
    /// Advanced by 50 when the manifest arrives and by up to 55 more across level downloads; Update
    /// reads its value to detect a stalled start.
    /// </summary>
    public ProgressBar.ProgressRadialBehaviour progressBar;

    /// <summary>
    /// Set on the first frame of Start; Update treats a non-null value as the sign that the
    /// manifest request has begun.
    /// </summary>
    private WWW www;

    /// <summary>
    /// Seconds accumulated by Update; it stops growing once the alert condition holds.
    /// </summary>
    private float timePassed;
    /// <summary>
    /// Keeps the connection alert to a single showing.
    /// </summary>
    private bool hasErrorMessageShown;
    /// <summary>
    /// Set by any failed level download; while true, Start leaves the stored manifest unchanged, so
    /// the same lines count as new on the next launch.
    /// </summary>
    private bool hasDownloadFailed;

    /// <summary>
    /// Filled in Start only after the manifest arrives, so they stay empty if the request fails.
    /// </summary>
    private string UpdateFilePath = string.Empty;
    private string LevelsFolder = string.Empty;
    private string UserGameDataFilePath = string.Empty;

    // Use this for initialization
    private IEnumerator Start()
    {
        // The fresh GUID in the query makes every request URL distinct, so no cached response is
        // reused.
        www = new WWW("http://www.gameserver.example/gameadmin/updates.php?hash=" + System.Guid.NewGuid().ToString());

        yield return www;

        // Any error ends the coroutine here, skipping level loading, CheckUserGameData and
        // UpdateComplete; only the timed alert in Update reports it.
        if (!string.IsNullOrEmpty(www.error))
        {
            yield break;
        }

        string remoteData = www.text;

        progressBar.IncrementValue(50.0f);

        UpdateFilePath = Path.Combine(Application.persistentDataPath, "update.data");
        UserGameDataFilePath = Path.Combine(Application.persistentDataPath, "user.data");
        LevelsFolder = Path.Combine(Application.persistentDataPath, "levels");

        if (!Directory.Exists(LevelsFolder))
        {
            Directory.CreateDirectory(LevelsFolder);
        }

        // With a stored manifest, only lines absent from it are downloaded; without one, every
        // line is. An empty response downloads nothing and adds no further progress.
        if (File.Exists(UpdateFilePath))
        {
            if (remoteData.Length > 0)
            {
                // An identical manifest means nothing to fetch, so the else branch adds the second
                // 50 in one step.
                if (remoteData != File.ReadAllText(UpdateFilePath))
                {
                    // Whole lines are compared, so a line whose text after the first '|' changed
                    // counts as new and its level is fetched again; the level name is the text
                    // before the first '|'.
                    string[] remoteLines = remoteData.Split('\n');
                    string[] localLines = File.ReadAllLines(UpdateFilePath);

                    // Differentiate first

                    var onlyNew = remoteLines.Except(localLines)
                                            .Select(a => a.Split('|')[0]);

                    // onlyNew is a lazy query, evaluated here and again by the loop, and Except
                    // also drops duplicate lines. Example: 5 new lines give 11 per download. With
                    // no new lines the float division yields infinity, but the loop body never
                    // runs.
                    float increment = 55f / onlyNew.Count();

                    foreach (string file in onlyNew)
                    {
                        // Yielding the inner coroutine waits until that download finishes, so
                        // files arrive one at a time in manifest order.
                        yield return DownloadLevelFile(file);
                        progressBar.IncrementValue(increment);
                    }

                    // Saving the manifest only after a clean run keeps the failed lines in the
                    // next diff.
                    if (!hasDownloadFailed)
                    {
                        File.WriteAllText(UpdateFilePath, remoteData);
                    }
                }
                else
                {
                    progressBar.IncrementValue(50.0f);
                }
            }
        }
        else
        {
            if (remoteData.Length > 0)
            {
                string[] lines = remoteData.Split('\n');

                List<string> levelNames = new List<string>();

                float increment = 55f / lines.Count();

                foreach (string file in lines)
                {
                    // An empty line, such as one after a trailing newline, gives an empty name
                    // that DownloadLevelFile refuses because it resolves to the levels folder
                    // itself.
                    string levelName = file.Split('|')[0];
                    levelNames.Add(levelName);

                    yield return DownloadLevelFile(levelName);

                    progressBar.IncrementValue(increment);
                }

                if (!hasDownloadFailed)
                {
                    File.WriteAllText(UpdateFilePath, remoteData);
                }
            }
        }

        // Names come from the stored manifest rather than the response, so after a failed download
        // the previous manifest's names are used, and none when it was never written.
        foreach (string line in File.Exists(UpdateFilePath) ? File.ReadAllLines(UpdateFilePath) : new string[0])
        {
            MultiplayerHandler.Instance.LevelFiles.Add(line.Split('|')[0]);
        }

        SME.Singleton<SnappyMapEditor>.Instance.mapManager.LoadMapsFromBuildDirectory();

        // Must follow the LevelFiles fill above, which it reads; UpdateComplete then runs with the
        // save list already published.
        CheckUserGameData();

        MultiplayerHandler.Instance.UpdateComplete();

        // Started by name, UploadComplete hides this object one second later.
        StartCoroutine("UploadComplete");
    }

    /// <summary>
    /// Downloads one level into the levels folder. A name that resolves outside it is skipped
    /// without marking a failure; a network error sets hasDownloadFailed and writes nothing.
    /// </summary>
    IEnumerator DownloadLevelFile(string fileName)
    {
        // Trimming trailing separators and then appending exactly one in the check stops a sibling
        // such as levels2 from passing as a prefix. Example: "../user.data" resolves to the parent
        // folder and is refused.
        string levelsRoot = Path.GetFullPath(LevelsFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string targetPath = Path.GetFullPath(Path.Combine(levelsRoot, fileName));

        if (!targetPath.StartsWith(levelsRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            yield break;
        }

        WWW www = new WWW("http://www.gameserver.example/gameadmin/gamefiles/" + fileName + "?hash=" + System.Guid.NewGuid().ToString());

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            hasDownloadFailed = true;
            yield break;
        }

        // Overwrites any existing file of the same name.
        File.WriteAllBytes(targetPath, www.bytes);
    }

    public void Complete()
    {
    }

    /// <summary>
    /// Waits one second, then deactivates this object, which also stops its Update.
    /// </summary>
    IEnumerator UploadComplete()
    {
        yield return new WaitForSeconds(1);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Brings the saved per-level list in line with LevelFiles. Names not yet saved get a fresh
    /// incomplete entry and saved names no longer listed are dropped. The result is published to
    /// MultiplayerHandler and written back to disk.
    /// </summary>
    void CheckUserGameData()
    {
        List<LevelData> userData = new List<LevelData>();

        if (File.Exists(UserGameDataFilePath))
        {
            // Deserialize
            using (FileStream streamIn = File.Open(UserGameDataFilePath, FileMode.Open))
            {
                // The binder limits which types the stream may create; any other type raises
                // SerializationException, which leaves this method and ends Start before
                // UpdateComplete.
                userData = (List<LevelData>)new BinaryFormatter { Binder = new UserDataBinder() }.Deserialize(streamIn);
            }

            // Filter the list
            var userLevels = userData.Select(a => a.levelName);

            // userLevels is lazy over userData, so from here on it also sees the entries added
            // below.
            var newLevels = MultiplayerHandler.Instance.LevelFiles
                                        .Except(userLevels);

            foreach (string levelName in newLevels)
            {
                userData.Add(new LevelData { levelName = levelName, isCompleted = false });
            }

            // Removal runs only when the list outgrew LevelFiles. Example: saved A, B, C and files
            // A, B, D: D is added, 4 > 3, so C is removed.
            if (userData.Count > MultiplayerHandler.Instance.LevelFiles.Count)
            {
                // ToList takes the names before RemoveAll changes userData, which the lazy
                // userLevels still reads.
                var levelsToRemove = userLevels.Except(MultiplayerHandler.Instance.LevelFiles).ToList();

                foreach (string levelToRemove in levelsToRemove)
                {
                    userData.RemoveAll(a => a.levelName == levelToRemove);
                }
            }
        }
        else
        {
            foreach (string levelName in MultiplayerHandler.Instance.LevelFiles)
            {
                userData.Add(new LevelData { levelName = levelName, isCompleted = false });
            }
        }

        // The same list is published and then rewritten to disk in full, since File.Create
        // truncates any older save.
        MultiplayerHandler.Instance.UserGameData = userData;

        //Serialize
        FileStream streamOut = File.Create(UserGameDataFilePath);
        (new BinaryFormatter()).Serialize(streamOut, userData);
        streamOut.Close();
    }

    // Only lets the saved level list and its entries be read back
    private sealed class UserDataBinder : SerializationBinder
    {
        /// <summary>
        /// Maps only LevelData, its array and List&lt;LevelData&gt;, ignoring the assembly name.
        /// The array is needed because a serialized List&lt;LevelData&gt; holds its items in a
        /// LevelData array.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            string levelDataName = typeof(LevelData).FullName;

            if (typeName == levelDataName)
            {
                return typeof(LevelData);
            }

            if (typeName == levelDataName + "[]")
            {
                return typeof(LevelData[]);
            }

            // Matched by prefix, since the full generic name goes on with the element type's
            // assembly details.
            if (typeName.StartsWith("System.Collections.Generic.List`1[[" + levelDataName + ","))
            {
                return typeof(List<LevelData>);
            }

            throw new SerializationException("Unexpected type in user data: " + typeName);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (www != null)
        {
            // Time accrues from the first frame; if the bar is still under 40 after more than 10
            // seconds, the alert shows once and the timer stops. An arriving manifest adds 50 at
            // once, which keeps this from firing.
            if (timePassed > 10 && progressBar.Value < 40)
            {
                if (!hasErrorMessageShown)
                {
                    NPBinding.UI.ShowAlertDialogWithSingleButton("Connection Error", "Please check your internet connection and start the game again.", "Ok", null);
                    Debug.Log("Please check your internet connection and start the game again.");

                    hasErrorMessageShown = true;
                }
            }
            else
            {
                timePassed += Time.deltaTime;
            }
        }
        else
        {
            if (www.error != string.Empty)
            {
                if (!hasErrorMessageShown)
                {
                    NPBinding.UI.ShowAlertDialogWithSingleButton("Connection Error", "Please check your internet connection and start the game again.", "Ok", null);
                    Debug.Log("Please check your internet connection and start the game again.");

                    hasErrorMessageShown = true;
                }
            }
        }
    }
}
