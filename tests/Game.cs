/*
 * Every test plays a fresh game: the static fields of the scripts, the stand-ins and the start are
 * put back as they were before any test ran, the prefs get a file of their own, and the scene that
 * example/ builds is built and started with one frame. Input goes in as example/ gives it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Game : IDisposable
{
    static readonly List<(FieldInfo field, object value)> Initial = new[] { typeof(SceneController), typeof(Engine), typeof(Scene) }
        .SelectMany(t => t.Assembly.GetTypes()).Where(t => !t.ContainsGenericParameters)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, Copy(f.GetValue(null)))).ToList();

    protected readonly string Prefs = Path.GetTempFileName();

    protected Game() => Restart();

    public void Dispose() => File.Delete(Prefs);

    static object Copy(object value) =>
        value is Array array ? array.Clone() : value is ICollection c && c.Count == 0 ? Activator.CreateInstance(value.GetType()) : value;

    /// <summary>A new start of the game, on the prefs saved so far.</summary>
    protected void Restart(int width = 720, int height = 1280)
    {
        foreach (var (field, value) in Initial) field.SetValue(null, Copy(value));
        PlayerPrefs.path = Prefs;
        Scene.Build(width, height);
        Engine.Frame();
    }

    protected void Save(params string[] prefs)
    {
        File.WriteAllLines(Prefs, prefs);
        Restart();
    }

    protected string Saved => File.ReadAllText(Prefs);

    protected static void Press(string button) => Assert.Null(Player.Press(button));

    protected static void Wait(float seconds) => Engine.Run(seconds);

    protected static bool Shown(string canvas) => GameObject.Find(canvas).GetComponent<Canvas>().enabled;

    protected static Text Text(string path) => GameObject.Find(path).GetComponent<Text>();

    protected static Image Image(string path) => GameObject.Find(path).GetComponent<Image>();

    protected static string Coins => Text("[UI] Coins/CoinsText").text;

    protected static bool Happened(string what) => Engine.Log.Any(e => e.Contains(what));

    protected static float X(GameObject o) => o.transform.localPosition.x;

    /// <summary>
    /// Waits until a throw will hit the villain past the victim, or the victim, throws, and lets the
    /// knife fly until it lands or leaves the screen.
    /// </summary>
    protected static GameObject Throw(bool atVillain = true)
    {
        for (int i = 0; i < 6000; i++, Engine.Frame())
        {
            float knife = X(SceneController.Knife), victim = Math.Abs(X(SceneController.Victim) - knife);
            if (SceneController.Reload || (atVillain ? victim < 3 || Math.Abs(X(SceneController.Villain) - knife) > 4 : victim > 0.5f))
                continue;
            var thrown = SceneController.Knife;
            Player.Tap();
            for (int j = 0; j < 120 && thrown.GetComponent<SceneObject>().IsThrown && thrown.transform.position.y < 64; j++) Engine.Frame();
            return thrown;
        }
        throw new Exception("no chance to throw");
    }
}
