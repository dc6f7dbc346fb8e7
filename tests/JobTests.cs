/*
 * One test for each job, started from Plugin as the host starts it, asserting what the player
 * would see.
 */
using System.Linq;
using HarmonyLib;
using MiteVik.HeldItemHud;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MiteVik.Tests;

public sealed class JobTests
{
    [Fact]
    public void HeldValuableShowsNameBandsValueAndPulsesTheVeryFragileSuffix()
    {
        using var scene = new Scene();
        var vase = scene.Held("Valuable_Museum_Vase(Clone)", 2.5f);
        var valuable = vase.gameObject.AddComponent<ValuableObject>();
        // Mass 2.5 gives MEDIUM, and the Durability Weak preset gives VERY FRAGILE although
        // fragility is only 20.
        valuable.durabilityPreset = new Durability { name = "Durability Weak" };
        // 800 of an original 1000 shows as LOST $200.
        Scene.Set(valuable, "dollarValueCurrent", 800f);
        Scene.Set(valuable, "dollarValueOriginal", 1000f);
        Scene.Set(valuable, "dollarValueSet", true);
        vase.gameObject.AddComponent<PhysGrabObjectImpactDetector>().fragility = 20f;
        // The crystal's lingerTime of 3 adds the ZERO GRAVITY line.
        vase.gameObject.AddComponent<ValuableDesertZeroGravCrystal>().lingerTime = 3f;

        Assert.Equal(("VASE\nMEDIUM · VERY FRAGILE", "VALUE ($800 / $1,000)\nLOST $200\nZERO GRAVITY · 3s LINGER"), scene.Show(vase));
        scene.Frame(0.05f);
        var info = scene.Left.textInfo;
        // The suffix begins where VERY FRAGILE starts at the end of the left text.
        var suffixStart = scene.Left.text.Length - "VERY FRAGILE".Length;
        // Glyphs before the suffix must keep the gradient's bottom-left colour.
        Color32 bottomLeft = new(255, 110, 0, 255);
        foreach (var glyph in info.characterInfo.Where(c => c.isVisible))
        {
            // Each visible glyph's colour is read from its first vertex in the first mesh.
            var color = info.meshInfo[0].colors32[glyph.vertexIndex];
            // At 0.1 s the suffix is dimmed to 0.93 while the rest keeps the gradient.
            if (glyph.index < suffixStart) Assert.Equal(bottomLeft, color);
            else Assert.Equal(238, color.r);
        }
        // TextMeshPro gives each glyph four vertices, so colors32[^4] is the last glyph's first
        // corner, which after another 0.25 s is back at full red, 255.
        scene.Frame(0.25f);
        Assert.Equal(255, scene.Left.textInfo.meshInfo[0].colors32[^4].r);
    }

    [Fact]
    public void HeldGunShowsNamePelletsDamageCooldownAndRange()
    {
        using var scene = new Scene();
        var shotgun = scene.Held("Item Gun Shotgun(Clone)");
        // The name comes from itemName rather than the prefab, and with disableUI set it stays in
        // the left column.
        var attributes = shotgun.gameObject.AddComponent<ItemAttributes>();
        attributes.item = new Item { itemName = "Shotgun" };
        Scene.Set(attributes, "disableUI", true);
        var gun = shotgun.gameObject.AddComponent<ItemGun>();
        gun.numberOfBullets = 6;
        gun.shootCooldown = 1.5f;
        gun.gunRange = 30f;
        // Damage comes from the bullet prefab's HurtCollider: 6 pellets at 10 each give 60 MAX.
        gun.bulletPrefab = scene.Root("bullet");
        var bullet = gun.bulletPrefab.AddComponent<ItemGunBullet>();
        bullet.hasHurtCollider = true;
        bullet.hurtCollider = gun.bulletPrefab.AddComponent<HurtCollider>();
        bullet.hurtCollider.enemyLogic = true;
        bullet.hurtCollider.enemyDamage = 10;

        Assert.Equal(("SHOTGUN\n6 PELLETS   |   DMG 10 EACH / 60 MAX", "COOLDOWN 1.5s\nRANGE 30m"), scene.Show(shotgun));
    }

    [Fact]
    public void HeldEquipmentShowsTheLocalPlayersUpgradeLevelAndCharge()
    {
        using var scene = new Scene();
        // Levels are looked up under the local player's id, here climb level 2, which gives +1.6
        // CLIMB STRENGTH.
        PlayerAvatar.local = scene.Root("player").AddComponent<PlayerAvatar>();
        PlayerAvatar.local.steamID = "7656";
        scene.Root("stats").AddComponent<StatsManager>().playerUpgradeTumbleClimb["7656"] = 2;
        // The left column is the prefab name without Item and the clone suffix, followed by the
        // category.
        var upgrade = scene.Held("Item Upgrade Tumble Climb(Clone)");
        upgrade.gameObject.AddComponent<ItemUpgrade>();
        upgrade.gameObject.AddComponent<ItemUpgradePlayerTumbleClimb>();
        // A battery life of 57.6 rounds to CHARGE 58%.
        var battery = upgrade.gameObject.AddComponent<ItemBattery>();
        (battery.hasBatteryVisuals, battery.batteryActive, battery.batteryLife) = (true, true, 57.6f);

        Assert.Equal(("UPGRADE TUMBLE CLIMB\nUPGRADE", "+1.6 CLIMB STRENGTH\nCHARGE 58%"), scene.Show(upgrade));
    }

    [Fact]
    public void ReleaseFadesThePanelOverAQuarterSecondThenHidesIt()
    {
        using var scene = new Scene();
        scene.Show(scene.Held("Item Cart Small(Clone)"));
        // After the release, each 0.0625 s frame takes a quarter off the alpha; the panel is still
        // active at 0.25 and hides once the full quarter second has passed.
        scene.Grabber.grabbed = false;
        var alphas = Enumerable.Range(0, 3).Select(_ => { scene.Frame(0.0625f); return scene.Alpha; }).ToArray();

        Assert.Equal(new[] { 0.75f, 0.5f, 0.25f }, alphas);
        Assert.True(scene.Panel!.gameObject.activeSelf);
        scene.Frame(0.0625f);
        Assert.False(scene.Panel!.gameObject.activeSelf);
    }

    [Fact]
    public void LensDistortionWarpsTheLabelsAndTheirVerticesComeBackWhenItIsOff()
    {
        using var scene = new Scene();
        scene.Lens.enabled.value = true;
        scene.Lens.intensity.value = -30f;
        scene.Show(scene.Held("Item Cart Small(Clone)"));
        // Undistorted, the first glyph's vertex 2 sits at (9, 15, 0), so with the lens on it must
        // have moved.
        var warped = scene.Left.textInfo.meshInfo[0].vertices[2];
        Assert.NotEqual(new Vector3(9f, 15f, 0f), warped);

        // Turning the lens off must restore the exact undistorted vertex on the next frame.
        scene.Lens.enabled.value = false;
        scene.Frame();
        Assert.Equal(new Vector3(9f, 15f, 0f), scene.Left.textInfo.meshInfo[0].vertices[2]);
    }

    [Fact]
    public void ModdedMainMenuShowsOneActiveRowAcrossStarts()
    {
        using var scene = new Scene();
        scene.Run.mainMenuCurrent = true;
        // Two Start calls still leave one row, alone under its own parent, and the lowercase
        // [modded] tag is accepted.
        var build = scene.MainPage("v0.3 [modded]");
        build.SendMessage("Start");
        build.SendMessage("Start");

        var row = build.transform.parent.Find(Scene.Row)!;
        Assert.Equal(1, row.parent.childCount);
        var text = row.GetComponent<TextMeshProUGUI>()!;
        Assert.Equal("ITEM HUD ACTIVE", text.text);
        Assert.Equal(new Color32(173, 213, 139, 255), (Color32)text.color);
    }

    [Fact]
    public void OpeningTheLobbyAddsOneFeedbackButtonThatOpensTheInvite()
    {
        using var scene = new Scene();
        scene.MainPage("v0.3");
        var lobby = scene.Lobby();
        // The start button's label is the model for the new label's font.
        var startLabel = lobby.GetComponent<MenuPageLobby>()!.startButton.GetComponentInChildren<TextMeshProUGUI>(true)!;
        // Opening the lobby twice must still leave a single holder.
        scene.Menu.PageOpen(MenuPageIndex.Lobby);
        scene.Menu.PageOpen(MenuPageIndex.Lobby);

        Assert.Equal(1, Scene.Count(lobby.transform, Scene.Holder));
        var button = lobby.transform.Find(Scene.Holder + "/Discord feedback button")!;
        var label = button.Find("Label")!.GetComponent<TextMeshProUGUI>()!;
        Assert.Equal("TELVOZA DISCORD", label.text);
        Assert.Same(startLabel.font, label.font);
        // The font is shared, yet the material must be a separate instance from the start
        // button's.
        Assert.NotSame(startLabel.fontSharedMaterial, label.fontSharedMaterial);
        Assert.True(label.extraPadding);
        Assert.True(button.Find("Discord icon")!.GetComponent<Image>()!.sprite);
        // A click is expected to print an OpenURL line, which Scene.Printed captures.
        Assert.Equal("OpenURL https://discord.gg/exampleinvite", Scene.Printed(() => button.GetComponent<Button>()!.onClick.Invoke()).Trim());
    }

    [Fact]
    public void UnloadRemovesPanelPatchesAndRowAndAFailedLoadReadsFailed()
    {
        using var scene = new Scene();
        Assert.True(scene.Plugin.ModStartupSucceeded);
        var build = scene.MainPage("v0.3 [MODDED]");
        scene.Run.mainMenuCurrent = true;
        build.SendMessage("Start");
        Assert.True(build.transform.parent.Find(Scene.Row));
        // The main menu flag is cleared before showing the panel, because the main menu hides it
        // at once.
        scene.Run.mainMenuCurrent = false;
        scene.Show(scene.Held("Item Cart Small(Clone)"));
        var panel = scene.Panel;
        Assert.True(panel);

        // Destroying the plugin's object must take the panel and the status row with it.
        Object.Destroy(scene.Plugin.gameObject);
        // The flag is set again, so the checks below can fail only because the plugin is gone, not
        // because the menu state rules the row out.
        scene.Run.mainMenuCurrent = true;
        Assert.False(panel);
        Assert.False(build.transform.parent.Find(Scene.Row));
        var lobby = scene.Lobby();
        scene.Menu.PageOpen(MenuPageIndex.Lobby);
        Assert.False(lobby.transform.Find(Scene.Holder));
        build.SendMessage("Start");
        Assert.False(build.transform.parent.Find(Scene.Row));

        // A new plugin whose ItemHudView constructor fails reports ModStartupSucceeded as false,
        // and the next Start writes ITEM HUD FAILED.
        Scene.Failing(AccessTools.Constructor(typeof(ItemHudView)), () => scene.Plugin = scene.Root("plug-in").AddComponent<Plugin>());
        Assert.False(scene.Plugin.ModStartupSucceeded);
        build.SendMessage("Start");
        Assert.Equal("ITEM HUD FAILED", build.transform.parent.Find(Scene.Row)!.GetComponent<TextMeshProUGUI>()!.text);
    }
}
