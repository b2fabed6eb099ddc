/*
 * Shared setup for the plugin tests, which run one at a time because the engine's object list, the
 * GUI record and Harmony's patches are all static. Each test starts with no config file, since its
 * working folder is new, so SaveConfig has to come before Load for a saved setting to be read. The
 * helpers run single frames with a key, a click or given control input, and read a setting's
 * current value through the plugin's static field.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using PriceHelper;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new scene in a new working folder; the plugin is loaded as the loader does, and its patches undone after.</summary>
public abstract class PluginTest : IDisposable
{
    protected const string ConfigPath = "BepInEx/config/welbevan.PriceHelper.cfg";
    /// <summary>
    /// Captured before the constructor changes folder, so Dispose can go back.
    /// </summary>
    readonly string home = Directory.GetCurrentDirectory();
    protected readonly PricingScene scene;

    protected PluginTest()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        scene = new PricingScene();
    }

    public void Dispose()
    {
        // Patches apply to the whole process, so without this one test's patches would still run
        // in the next test.
        new Harmony("welbevan.PriceHelper").UnpatchAll("welbevan.PriceHelper");
        Directory.SetCurrentDirectory(home);
    }

    protected static void SaveConfig(string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, text);
    }

    protected static void Load()
    {
        new GameObject("BepInEx_Manager").AddComponent<BepInExPlugin>();
        Engine.RunFrame();
    }

    /// <summary>
    /// Goes through the static config entry field named field and then its Value, so a test sees
    /// what a click or a saved file has set.
    /// </summary>
    protected static T Setting<T>(string field) => Traverse.Create(typeof(BepInExPlugin)).Field(field).Property("Value").GetValue<T>();
    protected static void Key(KeyCode key) => Engine.RunFrame(new UnityEngine.Event { type = EventType.KeyDown, keyCode = key });
    protected static void Click(float x, float y) => Engine.RunFrame(new UnityEngine.Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) });

    /// <summary>The number of the nth control drawn whose record starts with the given text.</summary>
    protected static int Control(string start, int nth = 0) =>
        GUI.Controls.Select((drawn, number) => (drawn, number)).Where(c => c.drawn.StartsWith(start)).ElementAt(nth).number;

    /// <summary>
    /// All the inputs apply to the same single frame. Control numbers are the ones from the last
    /// frame's drawing, found with Control.
    /// </summary>
    protected static void Give(params (int control, object input)[] inputs)
    {
        foreach (var (control, input) in inputs) GUI.Give(control, input);
        Engine.RunFrame();
    }
}
