using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world with the example's scenes registered, and drives them as the host
/// does: typed commands and frames.
/// </summary>
public abstract class GameTest
{
    protected readonly StringWriter Log = new StringWriter();

    protected GameTest()
    {
        Console.SetOut(Log);
        Host.Reset();
        Environment.SetEnvironmentVariable("MICROPHONE_WAV", null);
        TitleManager.isFirst = true;
        OptionData.currentVolume = OptionData.lastVolume = 1;
        OptionData.currentloudnessSensibility = OptionData.lastloudnessSensibility = 50;
        UnityEngine.Random.InitState(1);
        Scenes.Register();
    }

    /// <summary>Opens the scene and runs its first few frames, before a player could act.</summary>
    protected static void Load(string scene)
    {
        Host.LoadScene(scene);
        Host.Step(5);
    }

    protected static void Type(params string[] lines)
    {
        foreach (var line in lines) Commands.Run(line);
    }

    protected static void Wait(float seconds) => Host.Step((int)Math.Round(seconds * 60));

    protected static T One<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    protected static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    /// <summary>The player's own waves: white, where enemies' are red and items' green.</summary>
    protected static WaveParticle[] PlayerWaves() => Array.FindAll(All<WaveParticle>(), p =>
    {
        var c = p.GetComponent<TrailRenderer>().startColor;
        return c.r == 1 && c.g == 1 && c.b == 1;
    });

    protected static void Place(Component c, float x, float y) => c.transform.position = new Vector3(x, y, c.transform.position.z);

    protected static T Field<T>(object target, string name)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }
}
