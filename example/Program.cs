/*
 * Does the host's part on the stand-ins in stubs/, so that every job runs from Plugin: the loader
 * adds the plug-in, the game shows its main menu and lobby, then a run in which a valuable, a gun
 * and a piece of equipment are held and released, and at last the loader unloads the plug-in.
 * Prints what a player would see, one line a fact.
 */
using System;
using System.Linq;
using HarmonyLib;
using MiteVik.HeldItemHud;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace MiteVik.Example;

internal static class Program
{
    private const string Holder = "telvoza Discord Feedback";
    private const string Row = "telvoza startup status list/telvoza.helditemhud";
    private static Plugin plugin = null!;
    private static RectTransform canvas = null!;
    private static float now;

    private static void Main()
    {
        // The loader: the plug-in's object, whose Awake runs as the component is added.
        plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        // The main menu, whose build label the engine starts.
        var run = new GameObject("Run Manager").AddComponent<RunManager>();
        run.mainMenuCurrent = true;
        var menu = new GameObject("Menu Manager").AddComponent<MenuManager>();
        var main = Page(menu, MenuPageIndex.Main);
        var discord = Child(main, "Discord Button").AddComponent<MenuButton>();
        Child(Child(discord.gameObject, "Animation"), "Image").AddComponent<Image>().sprite = new Sprite();
        main.AddComponent<MenuPageMain>().discordButton = discord;
        var build = Child(main, "Build Name");
        build.AddComponent<TextMeshProUGUI>().text = "v0.3 [MODDED]";
        build.AddComponent<BuildName>().SendMessage("Start");
        var row = main.transform.Find(Row)!.GetComponent<TextMeshProUGUI>()!;
        Console.WriteLine($"main menu status row: {row.text} ({(row.color.g > row.color.r ? "green" : "red")})");

        // The lobby, opened twice through the menu manager.
        var lobby = Lobby(menu);
        menu.PageOpen(MenuPageIndex.Lobby);
        var button = lobby.transform.Find(Holder + "/Discord feedback button")!;
        Console.WriteLine($"lobby button: {button.Find("Label")!.GetComponent<TextMeshProUGUI>()!.text}" +
            $" (icon {(button.Find("Discord icon") ? "shown" : "missing")})");
        button.GetComponent<Button>()!.onClick.Invoke();
        menu.PageOpen(MenuPageIndex.Lobby);
        Console.WriteLine($"lobby feedback buttons after a second opening: {Buttons(lobby)}");

        // A run: the HUD, its canvas, the item prompt and the overlay camera with lens distortion.
        run.mainMenuCurrent = false;
        new GameObject("HUD").AddComponent<HUD>().hideParent = new GameObject("HUD hide parent");
        canvas = (RectTransform)new GameObject("HUD Canvas", typeof(RectTransform), typeof(HUDCanvas)).transform;
        var prompt = Child(canvas.gameObject, "Item Info");
        prompt.AddComponent<TextMeshProUGUI>();
        prompt.AddComponent<ItemInfoUI>();
        var overlay = new GameObject("Camera Overlay", typeof(Camera), typeof(PostProcessLayer), typeof(CameraOverlay));
        // The camera's view puts the labels near the bottom left of the screen.
        overlay.GetComponent<Camera>()!.projectionMatrix = Matrix4x4.Ortho(-220f, 1700f, -100f, 980f, -1f, 1f);
        var lens = new LensDistortion();
        lens.enabled.value = true;
        lens.intensity.value = -30f;
        overlay.GetComponent<PostProcessLayer>()!.settings.Add(lens);
        var grabber = new GameObject("Local grabber").AddComponent<PhysGrabber>();
        grabber.isLocal = true;
        PlayerAvatar.local = new GameObject("Local player").AddComponent<PlayerAvatar>();
        PlayerAvatar.local.steamID = "76561190000000001";
        new GameObject("Stats Manager").AddComponent<StatsManager>().playerUpgradeTumbleClimb[PlayerAvatar.local.steamID] = 2;

        // A weak desert crystal worth $800 of its first $1,000.
        var crystal = Held("Valuable_Desert_Energy_Crystal(Clone)", 2.5f);
        var valuable = crystal.gameObject.AddComponent<ValuableObject>();
        valuable.durabilityPreset = new Durability { name = "Durability Weak" };
        Set(valuable, "dollarValueCurrent", 800f);
        Set(valuable, "dollarValueOriginal", 1000f);
        Set(valuable, "dollarValueSet", true);
        crystal.gameObject.AddComponent<PhysGrabObjectImpactDetector>().fragility = 90f;
        crystal.gameObject.AddComponent<ValuableDesertEnergyCrystalChunk>().staminaRechargePerSecond = 2.5f;
        Hold(grabber, crystal);
        Frame(0.1f);
        Print("valuable");
        Console.WriteLine($"VERY FRAGILE red at t={now:0.0}s: {SuffixRed()}");
        Frame(0.35f);
        Console.WriteLine($"VERY FRAGILE red at t={now:0.0}s: {SuffixRed()}");
        var warped = Label(true).textInfo.meshInfo[0].vertices[0];
        lens.enabled.value = false;
        Frame(0.05f);
        Console.WriteLine($"lens correction moves the first vertex to {warped}; with the effect off it is back at {Label(true).textInfo.meshInfo[0].vertices[0]}");

        // A shotgun, its name shown because the game's own prompt is off.
        var shotgun = Held("Item Gun Shotgun(Clone)", 3f);
        var attributes = shotgun.gameObject.AddComponent<ItemAttributes>();
        attributes.item = new Item { itemName = "Shotgun" };
        Set(attributes, "disableUI", true);
        var gun = shotgun.gameObject.AddComponent<ItemGun>();
        gun.numberOfBullets = 6;
        gun.shootCooldown = 1.5f;
        gun.gunRange = 30f;
        gun.bulletPrefab = new GameObject("Bullet");
        var bullet = gun.bulletPrefab.AddComponent<ItemGunBullet>();
        bullet.hasHurtCollider = true;
        bullet.hurtCollider = gun.bulletPrefab.AddComponent<HurtCollider>();
        bullet.hurtCollider.enemyLogic = true;
        bullet.hurtCollider.enemyDamage = 10;
        Hold(grabber, shotgun);
        Frame(0.05f);
        Print("gun");

        // A tumble climb upgrade, which the local player has at level 2. The game shows its own
        // prompt for it, so the panel leaves the name out.
        var upgrade = Held("Item Upgrade Player Tumble Climb(Clone)", 0.5f);
        upgrade.gameObject.AddComponent<ItemUpgrade>();
        upgrade.gameObject.AddComponent<ItemUpgradePlayerTumbleClimb>();
        Set(upgrade.gameObject.AddComponent<ItemAttributes>(), "cachedItemName", "Tumble Climb Upgrade");
        Hold(grabber, upgrade);
        Frame(0.05f);
        Print("equipment");

        // The release fades the panel out over a quarter second.
        grabber.grabbed = false;
        var panel = canvas.Find("telvoza Held Item HUD")!;
        while (panel.gameObject.activeSelf)
        {
            Frame(0.0625f);
            Console.WriteLine($"after release: alpha {panel.GetComponent<CanvasGroup>()!.alpha:0.00}, panel {(panel.gameObject.activeSelf ? "shown" : "hidden")}");
        }

        // The loader unloads the plug-in.
        UnityEngine.Object.Destroy(plugin.gameObject);
        Console.WriteLine($"after unload: panel {(panel ? "present" : "destroyed")}, status row {(main.transform.Find(Row) ? "present" : "removed")}");
        var fresh = Lobby(menu);
        menu.PageOpen(MenuPageIndex.Lobby);
        Console.WriteLine($"after unload: feedback buttons on a fresh lobby page: {Buttons(fresh)}");
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static GameObject Page(MenuManager menu, MenuPageIndex index)
    {
        var page = new GameObject("Menu Page " + index, typeof(RectTransform), typeof(MenuPage));
        menu.menuPages.RemoveAll(p => p.menuPageIndex == index);
        menu.menuPages.Add(new MenuManager.MenuPages { menuPageIndex = index, menuPage = page });
        return page;
    }

    /// <summary>A lobby page whose start button's label uses a font material with a glow.</summary>
    private static GameObject Lobby(MenuManager menu)
    {
        var lobby = Page(menu, MenuPageIndex.Lobby);
        var start = Child(lobby, "Start Button").AddComponent<MenuButton>();
        var startLabel = Child(start.gameObject, "Text").AddComponent<TextMeshProUGUI>();
        startLabel.fontSharedMaterial = new Material("_GlowColor", "_GlowInner", "_GlowOuter");
        startLabel.text = "START GAME";
        lobby.AddComponent<MenuPageLobby>().startButton = start;
        return lobby;
    }

    private static int Buttons(GameObject page) =>
        Enumerable.Range(0, page.transform.childCount).Count(i => page.transform.GetChild(i).gameObject.name == Holder);

    private static PhysGrabObject Held(string prefab, float mass)
    {
        var held = new GameObject(prefab).AddComponent<PhysGrabObject>();
        held.massOriginal = mass;
        return held;
    }

    private static void Hold(PhysGrabber grabber, PhysGrabObject held)
    {
        Set(grabber, "grabbedPhysGrabObject", held);
        grabber.grabbed = true;
    }

    private static void Set<T>(object target, string field, T value) => AccessTools.Field(target.GetType(), field).SetValue(target, value);

    /// <summary>One frame: the clock moves, LateUpdate runs, then TextMeshPro rebuilds dirty text.</summary>
    private static void Frame(float seconds)
    {
        Time.unscaledDeltaTime = seconds;
        Time.unscaledTime = now += seconds;
        plugin.SendMessage("LateUpdate");
        foreach (var left in new[] { true, false })
            if (canvas.Find("telvoza Held Item HUD") && Label(left).havePropertiesChanged) Label(left).ForceMeshUpdate();
    }

    private static TextMeshProUGUI Label(bool left) =>
        canvas.Find($"telvoza Held Item HUD/{(left ? "Left" : "Right")} item stats")!.GetComponent<TextMeshProUGUI>()!;

    private static void Print(string kind)
    {
        Console.WriteLine($"{kind} left:  {Label(true).text.Replace("\n", " | ")}");
        Console.WriteLine($"{kind} right: {Label(false).text.Replace("\n", " | ")}");
    }

    /// <summary>The red of the last glyph's first vertex, which pulses with the suffix.</summary>
    private static byte SuffixRed() => Label(true).textInfo.meshInfo[0].colors32[^4].r;
}
