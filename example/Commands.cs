using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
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
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return !Host.quit;
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Host.Step((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) * 60));
                break;
            case "screen":
                Console.Write(Screen());
                break;
            case "point":
            case "leave":
            case "click":
            case "slide":
                var target = Find(words[1]);
                if (target == null) { Console.WriteLine($"No active '{words[1]}' here."); break; }
                var data = new PointerEventData(EventSystem.current);
                if (words[0] == "point") foreach (var h in target.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
                if (words[0] == "leave") foreach (var h in target.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
                if (words[0] == "click") EventSystem.current?.SetSelectedGameObject(target);
                if (words[0] == "slide") target.GetComponent<Slider>().value = float.Parse(words[2], CultureInfo.InvariantCulture);
                if (words[0] == "click" || words[0] == "slide") Scenes.Bindings.GetValueOrDefault(target)?.Invoke();
                Host.Step();
                break;
            default:
                var keys = words[0].Split('+').Select(k => Enum.TryParse(k, true, out KeyCode key) ? key : KeyCode.None).ToArray();
                if (keys.Contains(KeyCode.None)) { Console.WriteLine($"Unknown command '{line.Trim()}'."); break; }
                Host.Hold(keys);
                Host.Step(words.Length > 1 ? int.Parse(words[1]) : 1);
                Host.Release();
                break;
        }
        return !Host.quit;
    }

    /// <summary>The active bound control with this name, else any active object with it.</summary>
    static GameObject Find(string name) =>
        Scenes.Bindings.Keys.FirstOrDefault(g => g != null && g.activeInHierarchy && g.name == name) ?? GameObject.Find(name);

    /// <summary>Each active object by path, its position, and what it shows.</summary>
    public static string Screen()
    {
        var text = new StringBuilder();
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            var shows = new StringBuilder();
            foreach (var c in t.GetComponents<Component>())
            {
                if (c is TMP_Text label) shows.Append($" text \"{label.text}\"");
                if (c is Image image) shows.Append($" alpha {image.color.a:F2} fill {image.fillAmount:F2}");
                if (c is Slider slider) shows.Append($" slider {slider.value:F2}");
                if (c is SpriteRenderer sprite && sprite.color.a > 0) shows.Append($" sprite alpha {sprite.color.a:F2}");
                if (c is AudioSource source && source.isPlaying) shows.Append($" playing {source.clip.name}");
            }
            var p = t.position;
            text.AppendLine($"{Path(t)} ({p.x:F1}, {p.y:F1}){shows}");
        }
        return text.ToString();
    }

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
