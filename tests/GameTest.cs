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

    /// <summary>A WAV for the microphone: silence, then a 440 Hz tone at half scale (mono, 16-bit).</summary>
    protected static string Voice(string name, float silentSeconds, float loudSeconds)
    {
        string wav = Path.Combine(Path.GetTempPath(), name);
        int rate = 16000, silent = (int)(rate * silentSeconds), n = silent + (int)(rate * loudSeconds);
        using (var w = new BinaryWriter(File.Create(wav)))
        {
            w.Write("RIFF"u8.ToArray()); w.Write(36 + n * 2); w.Write("WAVEfmt "u8.ToArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data"u8.ToArray()); w.Write(n * 2);
            for (int i = 0; i < n; i++) w.Write((short)(i < silent ? 0 : 0.5 * 32767 * Math.Sin(2 * Math.PI * 440 * i / rate)));
        }
        return wav;
    }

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
