/*
 * The host's side for the tests, on the stand-ins: the plug-in added as the loader adds it, a run
 * with its HUD, canvas, overlay camera and local grabber, menu pages, and frames as the engine runs
 * them. Disposing unloads the plug-in and destroys the scene, so each test starts clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using MiteVik.HeldItemHud;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

// The host's singletons and Harmony's patches are process-wide.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MiteVik.Tests;

internal sealed class Scene : IDisposable
{
    internal const string Holder = "telvoza Discord Feedback";
    internal const string Row = "telvoza startup status list/telvoza.helditemhud";
    private readonly List<GameObject> roots = new();
    internal readonly RunManager Run;
    internal readonly HUD Hud;
    internal readonly PhysGrabber Grabber;
    internal readonly LensDistortion Lens = new();
    internal readonly MenuManager Menu;
    internal RectTransform Canvas;
    internal Plugin Plugin;

    internal Scene()
    {
        Time.timeScale = 1f;
        Time.unscaledTime = 0f;
        Plugin = Root("plug-in").AddComponent<Plugin>();
        Run = Root("run").AddComponent<RunManager>();
        Hud = Root("hud").AddComponent<HUD>();
        Hud.hideParent = Root("hud parent");
        Canvas = NewCanvas();
        var overlay = Root("overlay", typeof(Camera), typeof(PostProcessLayer), typeof(CameraOverlay));
        overlay.GetComponent<Camera>()!.projectionMatrix = Matrix4x4.Ortho(-220f, 1700f, -100f, 980f, -1f, 1f);
        overlay.GetComponent<PostProcessLayer>()!.settings.Add(Lens);
        Grabber = Root("grabber").AddComponent<PhysGrabber>();
        Grabber.isLocal = true;
        Menu = Root("menu").AddComponent<MenuManager>();
        PlayerAvatar.local = null!;
    }

    internal GameObject Root(string name, params Type[] types)
    {
        var root = new GameObject(name, types);
        roots.Add(root);
        return root;
    }

    internal RectTransform NewCanvas() => (RectTransform)Root("canvas", typeof(RectTransform), typeof(HUDCanvas)).transform;

    internal static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    internal static void Set<T>(object target, string field, T value) => AccessTools.Field(target.GetType(), field).SetValue(target, value);

    internal PhysGrabObject Held(string prefab, float mass = 2f)
    {
        var held = Root(prefab).AddComponent<PhysGrabObject>();
        held.massOriginal = mass;
        return held;
    }

    internal void Hold(PhysGrabObject held)
    {
        Set(Grabber, "grabbedPhysGrabObject", held);
        Grabber.grabbed = true;
    }

    /// <summary>One frame: the clock moves, LateUpdate runs, then TextMeshPro rebuilds dirty text.</summary>
    internal void Frame(float seconds = 0.05f)
    {
        Time.unscaledDeltaTime = seconds;
        Time.unscaledTime += seconds;
        Plugin.SendMessage("LateUpdate");
        foreach (var label in new[] { Panel?.Find("Left item stats"), Panel?.Find("Right item stats") })
        {
            var text = label ? label!.GetComponent<TextMeshProUGUI>() : null;
            if (text && text!.havePropertiesChanged) text.ForceMeshUpdate();
        }
    }

    internal Transform? Panel => Canvas.Find("telvoza Held Item HUD");
    internal TextMeshProUGUI Left => Panel!.Find("Left item stats")!.GetComponent<TextMeshProUGUI>()!;
    internal TextMeshProUGUI Right => Panel!.Find("Right item stats")!.GetComponent<TextMeshProUGUI>()!;
    internal float Alpha => Panel!.GetComponent<CanvasGroup>()!.alpha;

    /// <summary>Holds the object for a frame and returns the panel's two columns.</summary>
    internal (string Left, string Right) Show(PhysGrabObject held)
    {
        Hold(held);
        Frame();
        return (Left.text, Right.text);
    }

    /// <summary>A main page whose Discord button has an icon, and its build label, not yet started.</summary>
    internal BuildName MainPage(string label, bool icon = true)
    {
        var main = Page(MenuPageIndex.Main);
        var discord = Child(main, "Discord Button").AddComponent<MenuButton>();
        if (icon) Child(Child(discord.gameObject, "Animation"), "Image").AddComponent<Image>().sprite = new Sprite();
        main.AddComponent<MenuPageMain>().discordButton = discord;
        var build = Child(main, "Build Name");
        build.AddComponent<TextMeshProUGUI>().text = label;
        return build.AddComponent<BuildName>();
    }

    /// <summary>A lobby page whose start button's label, when it has one, has a glowing font.</summary>
    internal GameObject Lobby(bool font = true)
    {
        var lobby = Page(MenuPageIndex.Lobby);
        var start = Child(lobby, "Start Button").AddComponent<MenuButton>();
        if (font) Child(start.gameObject, "Text").AddComponent<TextMeshProUGUI>().fontSharedMaterial = new Material("_GlowColor");
        lobby.AddComponent<MenuPageLobby>().startButton = start;
        return lobby;
    }

    internal GameObject Page(MenuPageIndex index)
    {
        var page = Root("page " + index, typeof(RectTransform), typeof(MenuPage));
        Menu.menuPages.RemoveAll(p => p.menuPageIndex == index);
        Menu.menuPages.Add(new MenuManager.MenuPages { menuPageIndex = index, menuPage = page });
        return page;
    }

    internal static int Count(Transform parent, string name)
    {
        var count = 0;
        for (var i = 0; i < parent.childCount; i++) count += parent.GetChild(i).gameObject.name == name ? 1 : 0;
        return count;
    }

    /// <summary>What the action prints, as the stand-ins print what would go to a browser or log.</summary>
    internal static string Printed(Action action)
    {
        var before = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(before); }
        return output.ToString();
    }

    /// <summary>Makes the method throw for the length of the action, through a Harmony prefix.</summary>
    internal static void Failing(System.Reflection.MethodBase method, Action action)
    {
        var harmony = new Harmony("tests.failing");
        harmony.Patch(method, prefix: new HarmonyMethod(typeof(Scene), nameof(Throw)));
        try { action(); }
        finally { harmony.UnpatchAll(harmony.Id); }
    }

    private static bool Throw() => throw new InvalidOperationException("injected failure");

    public void Dispose()
    {
        UnityEngine.Object.Destroy(Plugin.gameObject);
        foreach (var root in roots) UnityEngine.Object.Destroy(root);
    }
}
