// Stand-in for the Snappy Map Editor store asset: its map manager loads the map files
// in persistentDataPath/levels and keeps them by name.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SME
{
    public class Singleton<T> where T : new()
    {
        private static T instance;

        public static T Instance
        {
            get { return instance ??= new T(); }
        }
    }
}

public class SnappyMapEditor
{
    public MapManager mapManager = new MapManager();
}

public class MapManager
{
    public Dictionary<string, string> maps = new Dictionary<string, string>();

    public void LoadMapsFromBuildDirectory()
    {
        maps.Clear();

        foreach (string file in Directory.GetFiles(Path.Combine(Application.persistentDataPath, "levels")))
        {
            maps[Path.GetFileName(file)] = File.ReadAllText(file);
        }
    }
}
