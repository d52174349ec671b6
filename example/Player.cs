/*
 * The engine's part in play: a player's input as the scene's buttons and touch screen give it, and
 * the screen printed as text, since nothing is rendered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public static class Player
{
    static readonly (Color color, string name)[] Colors = {
        (Color.white, "white"), (Color.red, "red"), (Color.black, "black"), (Color.magenta, "magenta"),
        (new Color32(0, 0, 0, 88), "grey"), (new Color32(27, 231, 0, 255), "green"),
        (new Color32(203, 226, 9, 255), "yellow") };

    /// <summary>
    /// What a click on the button does, as the scene's buttons are wired: it is selected and
    /// SceneController.ButtonPressed is called. Refused for a button that a person can't click.
    /// </summary>
    public static string Press(string name)
    {
        var button = GameObject.Find(name);
        var image = button?.GetComponent<Image>();
        if (image == null || !image.enabled || !OnEnabledCanvas(button.transform))
            return name + " can't be clicked now";
        EventSystem.current.currentSelectedGameObject = button;
        GameObject.Find("Scene Controller").GetComponent<SceneController>().ButtonPressed();
        Engine.Frame();
        return null;
    }

    static bool OnEnabledCanvas(Transform t)
    {
        var canvas = t.gameObject.GetComponent<Canvas>();
        return canvas != null ? canvas.enabled : t.parent != null && OnEnabledCanvas(t.parent);
    }

    /// <summary>A touch on the field: nothing selected, mouse button 0 down for one frame.</summary>
    public static void Tap()
    {
        EventSystem.current.currentSelectedGameObject = null;
        Engine.Tapped = true;
        Engine.Frame();
        Engine.Tapped = false;
    }

    /// <summary>Each enabled canvas, the game scene, the background, the audio, and what happened since the last print.</summary>
    public static string Screen()
    {
        float view = GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize;
        var lines = new List<string> {
            $"--- {Engine.Now:0.00} s | screen {UnityEngine.Screen.width}x{UnityEngine.Screen.height} | camera {view} | time scale {Time.timeScale} | volume {AudioListener.volume}" };
        foreach (var canvas in Engine.Live().Select(o => o.GetComponent<Canvas>()).Where(c => c != null && c.enabled))
            lines.Add(canvas.name + ": " + Children(canvas.transform, true));
        var game = GameObject.Find("Game Scene").transform.Cast<Transform>();
        lines.Add("Game Scene: " + string.Join(", ", game.Where(t => System.Math.Abs(t.position.y) <= view).Select(Model))
            + $" ({game.Count(t => System.Math.Abs(t.position.y) > view)} off screen)");
        lines.Add("BG: " + GameObject.FindGameObjectWithTag("BG").name);
        lines.Add("audio: " + string.Join(", ", Engine.Live().Select(o => o.GetComponent<AudioSource>())
            .Where(s => s?.isPlaying == true).Select(s => $"{s.clip.name} {s.time:0.0}/{s.clip.length} s")));
        lines.Add("events: " + string.Join("; ", Engine.Log));
        Engine.Log.Clear();
        return string.Join("\n", lines);
    }

    static string Children(Transform t, bool top) =>
        string.Join(", ", t.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(c => Element(c, top)).Where(e => e != null));

    /// <summary>Name, place when not 0, turn, sprite, colour when not white, text, then its children in braces; null when nothing shows.</summary>
    static string Element(Transform t, bool top)
    {
        var image = t.gameObject.GetComponent<Image>();
        var text = t.gameObject.GetComponent<Text>();
        var parts = new List<string> { t.name };
        if (t.localPosition.y != 0 || top) parts.Add($"@{t.localPosition.y:0.#}" + (t.localPosition.z != 0 ? $" z {t.localPosition.z:0.#}" : ""));
        if (t.localRotation.angle > 0.5f) parts.Add($"turned {t.localRotation.angle:0}°");
        bool shown = image != null && image.enabled && image.color.a > 0;
        if (shown)
        {
            if (image.sprite != null) parts.Add(image.sprite.name);
            if (image.color != Color.white) parts.Add(ColorName(image.color));
        }
        bool written = text != null && text.enabled && text.color.a > 0 && text.text != "";
        if (written)
            parts.Add($"\"{text.text}\"" + (text.color.a < 1 ? $" alpha {text.color.a:0.00}" : ""));
        var children = Children(t, false);
        if (children != "") parts.Add("{" + children + "}");
        bool hidden = image != null ? !shown : text != null && !written;
        return hidden && children == "" ? null : string.Join(" ", parts);
    }

    static string ColorName(Color c)
    {
        var known = Colors.FirstOrDefault(k => k.color == c).name;
        return known ?? $"rgba({c.r:0.##}, {c.g:0.##}, {c.b:0.##}, {c.a:0.##})";
    }

    static string Model(Transform t)
    {
        var children = string.Join(", ", t.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(Model));
        return $"{t.name} at ({t.position.x:0.#}, {t.position.y:0.#})" + (t.rotation.angle > 0.5f ? $" turned {t.rotation.angle:0}°" : "")
            + (children != "" ? " {" + children + "}" : "");
    }
}
