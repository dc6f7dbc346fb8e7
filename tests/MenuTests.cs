/*
 * The menu parts' rules: when the status row stays away, and the lobby button's other pages,
 * missing font, missing icon and glow, and a failure while it is built.
 */
using MiteVik.Lobby;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace MiteVik.Tests;

public sealed class MenuTests
{
    [Fact]
    public void StatusRowNeedsAModdedLabelOnTheMainMenu()
    {
        using var scene = new Scene();
        // Text after the [MODDED] tag keeps the row away, even on the main menu.
        var plain = scene.MainPage("v0.3 [MODDED] beta");
        scene.Run.mainMenuCurrent = true;
        plain.SendMessage("Start");
        Assert.False(plain.transform.parent.Find("telvoza startup status list"));

        var modded = scene.MainPage("v0.3 [MODDED]");
        // A bare [MODDED] label gets no row either when the main menu is not current.
        scene.Run.mainMenuCurrent = false;
        modded.SendMessage("Start");
        Assert.False(modded.transform.parent.Find("telvoza startup status list"));
    }

    [Fact]
    public void OnlyTheLobbyWithAStartButtonFontGetsTheButton()
    {
        using var scene = new Scene();
        var main = scene.MainPage("v0.3").transform.parent;
        // Opening the main page adds no holder.
        scene.Menu.PageOpen(MenuPageIndex.Main);
        Assert.False(main.Find(Scene.Holder));
        // A lobby whose start button has no font gets no button.
        var lobby = scene.Lobby(font: false);
        scene.Menu.PageOpen(MenuPageIndex.Lobby);
        Assert.False(lobby.transform.Find(Scene.Holder));
    }

    [Fact]
    public void WithoutAnIconOrGlowTheLabelFillsTheRowInTheFontsOwnMaterial()
    {
        using var scene = new Scene();
        // icon: false leaves the button without its icon.
        scene.MainPage("v0.3", icon: false);
        var lobby = scene.Lobby();
        // The new label must end up with this exact material instance from the start button.
        var material = new Material();
        lobby.GetComponent<MenuPageLobby>()!.startButton.GetComponentInChildren<TextMeshProUGUI>(true)!.fontSharedMaterial = material;
        scene.Menu.PageOpen(MenuPageIndex.Lobby);

        var row = lobby.transform.Find(Scene.Holder + "/Discord feedback button")!;
        Assert.False(row.Find("Discord icon"));
        var label = row.Find("Label")!;
        // With no icon, the label's offsetMin is zero, so it fills the row.
        Assert.Equal(Vector2.zero, ((RectTransform)label).offsetMin);
        Assert.Same(material, label.GetComponent<TextMeshProUGUI>()!.fontSharedMaterial);
    }

    [Fact]
    public void AFailureWhileBuildingDestroysTheHalfBuiltButton()
    {
        using var scene = new Scene();
        scene.MainPage("v0.3");
        var lobby = scene.Lobby();
        var printed = "";
        // Apply is made to fail while the lobby opens; the half-built holder must be gone and the
        // failure printed.
        Scene.Failing(AccessTools.Method(typeof(LobbyDiscordGlow), nameof(LobbyDiscordGlow.Apply)),
            () => printed = Scene.Printed(() => scene.Menu.PageOpen(MenuPageIndex.Lobby)));

        Assert.False(lobby.transform.Find(Scene.Holder));
        Assert.Contains("could not add the Discord feedback button", printed);
    }
}
