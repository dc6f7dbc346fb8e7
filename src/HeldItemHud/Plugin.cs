/*
 * Plugin entry point that connects the held item reader to the HUD view. After a successful start,
 * each LateUpdate hides, fades or shows the panel depending on game state and whether an item is
 * held.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace MiteVik.HeldItemHud;

[BepInPlugin(Id, "Held Item HUD", "0.1.0")]
public sealed class Plugin : BaseUnityPlugin
{
    internal const string Id = "telvoza.helditemhud";
    private HeldItemReader reader = null!;
    private ItemHudView view = null!;
    private Harmony lobbyPatch = null!;
    public bool ModStartupSucceeded { get; private set; }

    private void Awake()
    {
        try
        {
            // Registered first with a lambda that is read later, so a failure below still reports
            // as not started.
            MiteVik.Startup.StartupStatusRows.Register(Id, "ITEM HUD", () => ModStartupSucceeded, Logger);
            reader = new HeldItemReader();
            view = new ItemHudView();
            lobbyPatch = new Harmony("telvoza.helditemhud.lobby");
            lobbyPatch.CreateClassProcessor(typeof(MiteVik.Lobby.LobbyDiscordFeedback)).Patch();
            ModStartupSucceeded = true;
            Logger.LogInfo("Held Item HUD 0.1.0 loaded.");
        }
        catch (System.Exception ex)
        {
            Logger.LogError($"Held Item HUD could not initialize: {ex}");
        }
    }

    private void LateUpdate()
    {
        // Awake failed, so reader and view may be unset.
        if (!ModStartupSucceeded) return;
        HUD? native = HUD.instance;
        HUDCanvas? nativeCanvas = HUDCanvas.instance;
        // A hidden or absent HUD, no active run, the main menu or a paused time scale hides the
        // panel at once without fading.
        if (!native || native!.hidden || !native.hideParent ||
            !native.hideParent.activeInHierarchy ||
            !nativeCanvas || !RunManager.instance || SemiFunc.IsMainMenu() ||
            Time.timeScale <= 0f)
        {
            view.Hide();
            return;
        }

        var canvas = (RectTransform)nativeCanvas!.transform;
        if (!reader.TryRead(out HeldItemInfo item))
        {
            view.FadeOut(canvas, Time.unscaledDeltaTime);
            return;
        }
        view.Show(canvas, item);
    }

    private void OnDestroy()
    {
        // Null checks cover an Awake that threw before these were assigned.
        view?.Dispose();
        lobbyPatch?.UnpatchSelf();
        MiteVik.Startup.StartupStatusRows.Unregister();
    }
}
