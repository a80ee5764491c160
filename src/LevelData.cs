using UnityEngine;

/// <summary>
/// This data structure represents levels.
/// </summary>
[System.Serializable]
public class LevelData 
{
    /// <summary>
    /// Saved through BinaryFormatter in the user data file, so field names and types are part of
    /// that file's format.
    /// </summary>
    public string levelName;
    public bool isCompleted;

    public int score;
    public float completionTime;
}
