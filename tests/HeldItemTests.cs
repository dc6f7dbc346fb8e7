/*
 * Reading what is held: the equipment lines' order and fallbacks, the upgrade levels of the local
 * player, and the reader's name priority, caches and hidden name.
 */
using System;
using MiteVik.HeldItemHud;
using UnityEngine;
using Xunit;

namespace MiteVik.Tests;

public sealed class HeldItemTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own Scene, which Dispose
    /// tears down.
    /// </summary>
    private readonly Scene scene = new();

    /// <summary>
    /// Holds a new object named prop and adds the given components; that component set is what
    /// decides the line HeldEquipment picks.
    /// </summary>
    private PhysGrabObject Prop(params Type[] parts)
    {
        var prop = scene.Held("prop");
        foreach (var part in parts) prop.gameObject.AddComponent(part);
        return prop;
    }

    [Fact]
    public void EquipmentTakesTheFirstMatchInItsOrderThenDescriptionOrCategory()
    {
        // The explosive outranks the health pack on the same object, and a tickTime of 3 becomes
        // the statistic FUSE 3s.
        var grenade = Prop(typeof(ItemGrenade), typeof(ItemGrenadeExplosive), typeof(ItemHealthPack));
        grenade.GetComponent<ItemGrenade>()!.tickTime = 3f;
        Assert.Equal(("160 ENEMY DMG\n75 PLAYER DMG", "FUSE 3s"), HeldEquipment.Read(grenade, null!));
        // The StunExplosion sits on an inactive child, yet its HurtCollider is still read; with
        // tickTime left unset the statistic stays empty.
        var stun = Prop(typeof(ItemGrenade));
        var blast = Scene.Child(stun.gameObject, "blast");
        blast.SetActive(false);
        var hit = Scene.Child(blast.AddComponent<StunExplosion>().gameObject, "hit").AddComponent<HurtCollider>();
        (hit.enemyLogic, hit.enemyStun, hit.enemyStunTime) = (true, true, 2f);
        Assert.Equal(("STUN 2s", ""), HeldEquipment.Read(stun, null!));
        // The health pack outranks PowerCrystal, so healAmount 25 reads HEALS 25 HP.
        var health = Prop(typeof(ItemHealthPack), typeof(PowerCrystal));
        health.GetComponent<ItemHealthPack>()!.healAmount = 25;
        Assert.Equal(("HEALS 25 HP", ""), HeldEquipment.Read(health, null!));
        // The power_crystal item type wins over the whip component on the prop.
        var crystal = new Item { itemType = SemiFunc.itemType.power_crystal };
        Assert.Equal(("RECHARGES ITEM BATTERIES", "TRUCK CHARGER"), HeldEquipment.Read(Prop(typeof(ItemMeleeWhip)), crystal));
        // Whip and plain melee together give the MELEE line, with the whip's reach of 2.5 shown as
        // REACH 2.5m.
        var whip = Prop(typeof(ItemMeleeWhip), typeof(ItemMelee));
        whip.GetComponent<ItemMeleeWhip>()!.reach = 2.5f;
        Assert.Equal(("MELEE", "REACH 2.5m"), HeldEquipment.Read(whip, null!));
        // The upgrade components outrank the grenade item type passed with them.
        var described = new Item { itemType = SemiFunc.itemType.grenade, description = " throws far " };
        Assert.Equal(("UPGRADE", "+20 MAX HP"), HeldEquipment.Read(Prop(typeof(ItemUpgrade), typeof(ItemUpgradePlayerHealth)), described));
        // With no matching component, the category and the trimmed, uppercased description are
        // used.
        Assert.Equal(("GRENADE", "THROWS FAR"), HeldEquipment.Read(Prop(), described));
        Assert.Equal(("POCKET CART", ""), HeldEquipment.Read(Prop(), new Item { itemType = SemiFunc.itemType.pocket_cart }));
        Assert.Equal(("", ""), HeldEquipment.Read(Prop(), null!));
    }

    [Fact]
    public void MeleeDamageAndStunFallBackWhenThereIsNothingToShow()
    {
        var melee = Prop(typeof(ItemMelee));
        Assert.Equal("MELEE", HeldEquipment.Read(melee, null!).line);
        // A collider without enemyLogic is ignored, even with 40 damage, on an inactive child.
        var blade = Scene.Child(melee.gameObject, "blade");
        blade.SetActive(false);
        var hit = blade.AddComponent<HurtCollider>();
        (hit.enemyDamage, hit.enemyStun, hit.enemyStunTime) = (40, true, 0f);
        Assert.Equal("MELEE", HeldEquipment.Read(melee, null!).line);
        // Once enemyLogic is set the damage shows, while a stun time of 0 adds nothing.
        hit.enemyLogic = true;
        Assert.Equal("40 ENEMY DMG", HeldEquipment.Read(melee, null!).line);
        hit.enemyStunTime = 1.5f;
        Assert.Equal("40 ENEMY DMG\nSTUN 1.5s", HeldEquipment.Read(melee, null!).line);
        // With zero damage and no stun nothing is left to show, so the line goes back to MELEE.
        hit.enemyDamage = 0;
        hit.enemyStun = false;
        Assert.Equal("MELEE", HeldEquipment.Read(melee, null!).line);
    }

    [Fact]
    public void UpgradeLevelsAreTheLocalPlayers()
    {
        // Levels are keyed by player id, so the other player's climb level 3 must not count.
        var stats = scene.Root("stats").AddComponent<StatsManager>();
        stats.playerUpgradeTumbleClimb["other"] = 3;
        stats.playerUpgradeTumbleWings["me"] = 1;
        stats.playerUpgradeDeathHeadBattery["me"] = 2;
        var deathHead = Prop(typeof(ItemUpgrade), typeof(ItemUpgradeDeathHeadBattery));
        Assert.Equal("+5s DEATH HEAD BATTERY", HeldEquipment.Read(deathHead, null!).statistic);

        // With the local id at death-head level 2 the same upgrade reads +4.51s instead of +5s, so
        // the bonus shown depends on the current level.
        PlayerAvatar.local = scene.Root("player").AddComponent<PlayerAvatar>();
        PlayerAvatar.local.steamID = "me";
        Assert.Equal("+4.51s DEATH HEAD BATTERY", HeldEquipment.Read(deathHead, null!).statistic);
        // Only the other player has climb levels, so the local player's first one reads as an
        // unlock.
        Assert.Equal("UNLOCKS TUMBLE CLIMB", HeldEquipment.Read(Prop(typeof(ItemUpgrade), typeof(ItemUpgradePlayerTumbleClimb)), null!).statistic);
        Assert.Equal("+0.25s WING TIME", HeldEquipment.Read(Prop(typeof(ItemUpgrade), typeof(ItemUpgradePlayerTumbleWings)), null!).statistic);
    }

    [Fact]
    public void ReaderNamesByCachedNameThenItemNameThenPrefab()
    {
        var reader = new HeldItemReader();
        string? NameOf(string cached, Item? item)
        {
            var held = Prop(typeof(ValuableObject));
            held.gameObject.name = "Valuable_Arctic_Ice_Block(Clone)";
            // ItemAttributes is added only when there is a cached name or an item, so the last
            // case falls through to the prefab name.
            if (item is not null || cached.Length > 0)
            {
                var attributes = held.gameObject.AddComponent<ItemAttributes>();
                attributes.item = item!;
                Scene.Set(attributes, "cachedItemName", cached);
            }
            scene.Hold(held);
            reader.TryRead(out var info);
            return info.Name;
        }
        Assert.Equal("Ice Bar", NameOf("Ice Bar", new Item { itemName = "Ice" }));
        // A cached name of only whitespace counts as missing, so the item's name is used.
        Assert.Equal("Ice", NameOf(" ", new Item { itemName = "Ice" }));
        // Valuable_, the one theme word Arctic and the clone suffix are all dropped.
        Assert.Equal("Ice Block", NameOf("", null));
    }

    [Fact]
    public void ReaderForgetsTheObjectOnReleaseAndRejectsADeadOne()
    {
        var reader = new HeldItemReader();
        var held = Prop();
        scene.Hold(held);
        Assert.True(reader.TryRead(out var info));
        Assert.Equal(ItemKind.Equipment, info.Kind);
        scene.Grabber.grabbed = false;
        Assert.False(reader.TryRead(out _));

        // Adding ValuableObject after the release and holding again reads Valuable, so the earlier
        // kind does not outlive the release.
        held.gameObject.AddComponent<ValuableObject>();
        scene.Hold(held);
        Assert.True(reader.TryRead(out info));
        Assert.Equal(ItemKind.Valuable, info.Kind);
        // A dead object is rejected even while it is still held.
        held.dead = true;
        Assert.False(reader.TryRead(out _));
    }

    [Fact]
    public void ReaderHidesTheNameWhileTheGamesPromptShowsUnlessThereIsNoOtherText()
    {
        // With default ItemAttributes the left column is left empty, while the gun's zero cooldown
        // still fills the right one.
        var gun = Prop(typeof(ItemGun), typeof(ItemAttributes));
        Assert.Equal("COOLDOWN 0s", scene.Show(gun).Right);
        Assert.Equal("", scene.Left.text);

        // This box has no other text, so its name stays; a massOriginal of 0 makes the mass come
        // from the rigidbody, and 5 falls in the HEAVY band.
        var box = Prop(typeof(ItemAttributes));
        box.gameObject.name = "Item Box";
        box.massOriginal = 0f;
        box.rb = box.gameObject.AddComponent<Rigidbody>();
        box.rb.mass = 5f;
        Assert.Equal(("BOX\nHEAVY", ""), scene.Show(box));
    }

    public void Dispose() => scene.Dispose();
}
