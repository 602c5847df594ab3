/*
 * Keeps one Statistics object in memory, stored with JsonUtility as save.json in the persistent
 * data folder. Load reads the file once per process and creates it from empty statistics if
 * absent; Save overwrites it.
 */
using System.IO;
using UnityEngine;

public static class Persistence{
    static readonly string path = Application.persistentDataPath + Path.AltDirectorySeparatorChar + "save.json";

    private static bool hasLoaded = false;
    private static Statistics statistics;
    public static Statistics Statistics {
        get => statistics;
    }

    public static void Load(){
        // Later calls keep the in-memory copy instead of reading the file again.
        if (hasLoaded)
            return;

        // A missing file is first written with defaults, so the read below finds a file.
        if (!File.Exists(path)){
            statistics = new Statistics();
            Save();
        }
        
        using (var streamReader = new StreamReader(path)){
            statistics = JsonUtility.FromJson<Statistics>(streamReader.ReadToEnd());
            hasLoaded = true;
        }
    }

    public static void Save(){
        var result = JsonUtility.ToJson(statistics);
        using (var streamWriter = new StreamWriter(path)){
            streamWriter.Write(result);
        }
    }
}
