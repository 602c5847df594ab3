using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, in a persistent data folder of the tests' own.
/// </summary>
public static class Play
{
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    static Play()
    {
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
    }

    /// <summary>A new start in the scene; the mode is what the menu would have chosen.</summary>
    public static Player Start(string scene = "MenuScene", GameManager.GameMode mode = GameManager.GameMode.SPEEDRUN, bool freshFiles = true)
    {
        Engine.Reset();
        Scenes.Mixer.SetFloat("MuteInEndscreen", 0);
        Get<System.Collections.Generic.List<Sound>>(typeof(EchoRenderPipeline), "sounds").Clear();
        if (freshFiles)
            foreach (string file in Directory.GetFiles(DataPath)) File.Delete(file);
        typeof(Persistence).GetField("hasLoaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        GameManager.Mode = mode;
        return new Player(scene);
    }

    /// <summary>Starts the round with the first echo press, as a player does.</summary>
    public static Player Round(GameManager.GameMode mode = GameManager.GameMode.SPEEDRUN)
    {
        Player player = Start("DemoScene", mode);
        player.Execute("Emit 1");
        player.Execute("Emit 0");
        return player;
    }

    public static T Get<T>(object target, string field)
    {
        for (Type t = target as Type ?? target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target is Type ? null : target);
        }
        throw new MissingFieldException(field);
    }

    public static void Set(object target, string field, object value) => Scenes.Set(target, field, value);

    public static T Find<T>(string name) where T : Component =>
        Array.Find(UnityEngine.Object.FindObjectsOfType<T>(), c => c.name == name);
}
