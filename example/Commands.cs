/*
 * Turns each typed line into input for the game loop: a key combination held for some frames, a
 * wait converted to frames, a pointer event or click on a named object, a slider value, or a text
 * dump of the scene. Every command that acts ends by stepping Host one or more frames, so its
 * effect shows in the next screen. Controls are looked up in Scenes.Bindings first, so a click
 * runs the action Scenes bound to that button. Screen reads component state in place of what a
 * renderer would draw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using NavMeshPlus.Components;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The typed commands: keys held for frames, waiting, pointing at and clicking buttons, sliders, and the
/// screen printed as text (the renderer's stand-in).
/// </summary>
public static class Commands
{
    /// <summary>Runs one command line; false once the game should stop.</summary>
    public static bool Run(string line)
    {
        // RemoveEmptyEntries lets repeated spaces pass, so "wait   2" still splits into two words.
        // A blank line steps no frames and only reports whether the game has already quit.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return !Host.quit;
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                if (words.Length != 2 || !Number(words[1], out float seconds)) return Unknown(line);
                // Seconds become frames at 60 a second, using Math.Round's default round-to-even:
                // 1.5 seconds gives 90 frames, and 0.025 gives 1.5, which rounds to 2.
                Host.Step((int)Math.Round(seconds * 60));
                break;
            case "screen":
                Console.Write(Screen());
                break;
            case "point":
            case "leave":
            case "click":
            case "slide":
                bool slide = words[0] == "slide";
                float value = 0;
                // point, leave and click take only a name, while slide also takes a value, so
                // "slide Volume 0.5" must be exactly three words.
                if (words.Length != (slide ? 3 : 2) || (slide && !Number(words[2], out value))) return Unknown(line);
                // Pointer events come in a frame's Update, after the Start of what was activated before it.
                Host.StartPending();
                var target = Find(words[1]);
                if (target == null) { Console.WriteLine($"No active '{words[1]}' here."); break; }
                if (slide && target.GetComponent<Slider>() == null) return Unknown(line);
                var data = new PointerEventData(EventSystem.current);
                if (words[0] == "point") foreach (var h in target.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
                if (words[0] == "leave") foreach (var h in target.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
                if (words[0] == "click")
                {
                    // The button is selected before its action runs. An object with no binding is
                    // only selected.
                    EventSystem.current?.SetSelectedGameObject(target);
                    Scenes.Bindings.GetValueOrDefault(target)?.Invoke();
                }
                if (slide) target.GetComponent<Slider>().value = value;
                // One frame is stepped so the handlers' effects show before the next command.
                Host.Step();
                break;
            default:
                // Each part of a combination such as "leftshift+w" is parsed case-insensitively. A
                // part that doesn't parse becomes None, which the next check rejects.
                var keys = words[0].Split('+').Select(k => Enum.TryParse(k, true, out KeyCode key) ? key : KeyCode.None).ToArray();
                int frames = 1;
                // An optional second word counts the frames to hold, so "space 30" holds space for
                // 30 frames and a bare "space" holds it for one.
                if (keys.Contains(KeyCode.None) || words.Length > 2 || (words.Length == 2 && !int.TryParse(words[1], out frames))) return Unknown(line);
                // A key on a new line is a new press: a key still down from the line before is let go for a frame first.
                if (keys.Any(Input.GetKey)) Host.Step();
                Host.Hold(keys);
                Host.Step(frames);
                // The keys are held for exactly the counted frames and then let go.
                Host.Release();
                break;
        }
        return !Host.quit;
    }

    static bool Unknown(string line)
    {
        Console.WriteLine($"Unknown command '{line.Trim()}'.");
        return !Host.quit;
    }

    /// <summary>
    /// The invariant culture reads "0.5" the same on any machine. NumberStyles.Float allows no
    /// thousands separator, so "0,5" is rejected.
    /// </summary>
    static bool Number(string word, out float value) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>The active bound control with this name, else any active object with it.</summary>
    static GameObject Find(string name) =>
        Scenes.Bindings.Keys.FirstOrDefault(g => g != null && g.activeInHierarchy && g.name == name) ?? GameObject.Find(name);

    /// <summary>Each active object by path, its position, and what it shows.</summary>
    public static string Screen()
    {
        var text = new StringBuilder();
        // Each transform gives one line: its path, its world position to one decimal, its rotation
        // if any, and then whatever its components show, in component order.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            var shows = new StringBuilder();
            foreach (var c in t.GetComponents<Component>())
            {
                if (c is TMP_Text label) shows.Append($" text \"{label.text}\" {Colour(label.color)}");
                if (c is Image image) shows.Append($" alpha {image.color.a:F2} fill {image.fillAmount:F2}");
                if (c is Slider slider) shows.Append($" slider {slider.value:F2}");
                if (c is SpriteRenderer sprite && sprite.color.a > 0) shows.Append($" sprite {Colour(sprite.color)}");
                if (c is TrailRenderer trail && trail.enabled) shows.Append($" trail {Colour(trail.startColor)}");
                if (c is Animator animator && animator.stateName != null) shows.Append($" animator {animator.stateName}");
                if (c is ParticleSystem particles && particles.particleCount > 0) shows.Append($" particles {particles.particleCount} {Colour(particles.main.startColor.color)}");
                if (c is NavMeshSurface surface && surface.bakeCount > 0) shows.Append($" navmesh builds {surface.bakeCount}");
                if (c is AudioSource source && source.isPlaying) shows.Append($" playing {source.clip.name}");
            }
            var p = t.position;
            // DeltaAngle maps eulerAngles.z into -180 to 180, so a z of 350 prints as rotation
            // -10.0. Turns under 0.05 degrees are left out.
            float turn = Mathf.DeltaAngle(0, t.eulerAngles.z);
            string rotation = Mathf.Abs(turn) >= 0.05f ? $" rotation {turn:F1}" : "";
            text.AppendLine($"{Path(t)} ({p.x:F1}, {p.y:F1}){rotation}{shows}");
        }
        // The mixer line appears only once SFXMaster holds a value.
        if (Scenes.Mixer.GetFloat("SFXMaster", out float decibels)) text.AppendLine($"Mixer SFXMaster {decibels:F1} dB");
        return text.ToString();
    }

    static string Colour(Color c) => $"({c.r:F2}, {c.g:F2}, {c.b:F2}) alpha {c.a:F2}";

    /// <summary>
    /// Parents are joined root first, so a Footsteps child of Player prints as "Player/Footsteps".
    /// </summary>
    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
