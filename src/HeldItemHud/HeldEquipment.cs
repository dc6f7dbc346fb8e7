/*
 * Builds two HUD texts for a held object: a main line and a statistic. Read checks components in a
 * fixed order (grenade, health pack, power crystal, whip, other melee, upgrade), so the first
 * match wins. When none match, it falls back to the item's description or category. Damage and
 * stun come from a HurtCollider found on the object. Some upgrade texts depend on the local
 * player's current level, read from StatsManager. ValuableDetail gives an extra line for two
 * valuable kinds and null for everything else.
 */
using UnityEngine;

namespace MiteVik.HeldItemHud;

internal static class HeldEquipment
{
    internal static (string line, string statistic) Read(PhysGrabObject prop, Item item)
    {
        var grenade = prop.GetComponent<ItemGrenade>();
        if (grenade) return ReadGrenade(prop, grenade);

        var health = prop.GetComponent<ItemHealthPack>();
        if (health) return (
            $"HEALS {health.healAmount} HP",
            "");
        // A crystal is recognised by its component or by the item's type; the type test is skipped
        // when item is null.
        if (prop.GetComponent<PowerCrystal>() || item && item.itemType == SemiFunc.itemType.power_crystal)
            return ("RECHARGES ITEM BATTERIES", "TRUCK CHARGER");

        // The whip is checked before generic melee; its crack collider supplies the damage line
        // and its reach supplies the statistic.
        var whip = prop.GetComponent<ItemMeleeWhip>();
        if (whip) return (
            DamageAndStun(whip.crackHurtCollider, "MELEE"),
            $"REACH {ItemHudText.Number(whip.reach)}m");
        var melee = prop.GetComponent<ItemMelee>();
        if (melee)
        {
            // The search includes inactive children.
            var hit = melee.GetComponentInChildren<HurtCollider>(true);
            return (DamageAndStun(hit, "MELEE"), "");
        }

        if (prop.GetComponent<ItemUpgrade>())
            return ("UPGRADE", UpgradeEffect(prop));

        // With a description, the category becomes the main line and the trimmed, upper-cased
        // description becomes the statistic.
        if (item && !string.IsNullOrWhiteSpace(item.description))
        {
            var category = Category(item);
            return (category, item.description.Trim().ToUpperInvariant());
        }
        // With no item, both texts are empty.
        return (item ? Category(item) : "", "");
    }

    internal static string ValuableDetail(PhysGrabObject prop)
    {
        var stamina = prop.GetComponent<ValuableDesertEnergyCrystalChunk>();
        if (stamina) return "STAMINA +" + ItemHudText.Number(stamina.staminaRechargePerSecond) + "/s";
        var zeroGravity = prop.GetComponent<ValuableDesertZeroGravCrystal>();
        // Null, not an empty string, marks an object with no extra detail.
        if (!zeroGravity) return null;
        return "ZERO GRAVITY · " + ItemHudText.Number(zeroGravity.lingerTime) + "s LINGER";
    }

    static (string, string) ReadGrenade(PhysGrabObject prop, ItemGrenade grenade)
    {
        // A tick time of zero or less leaves the fuse text empty.
        string fuse = grenade.tickTime > 0f ? "FUSE " + ItemHudText.Number(grenade.tickTime) + "s" : "";
        var stun = prop.GetComponentInChildren<StunExplosion>(true);
        if (stun)
        {
            var hit = stun.GetComponentInChildren<HurtCollider>(true);
            return (DamageAndStun(hit, "STUN GRENADE"), fuse);
        }
        if (prop.GetComponent<ItemGrenadeExplosive>())
            return (ItemHudText.LineBelow("160 ENEMY DMG", "75 PLAYER DMG"), fuse);
        if (prop.GetComponent<ItemGrenadeShockwave>()) return ("KNOCKBACK", fuse);
        if (prop.GetComponent<ItemGrenadeDuctTaped>()) return ("MULTIPLE GRENADES", fuse);
        return ("GRENADE", fuse);
    }

    static string DamageAndStun(HurtCollider hit, string fallback)
    {
        // Returns the fallback when there is no collider or enemyLogic is off. Otherwise it joins
        // a damage line and a stun line, and returns the fallback again if both are empty; for
        // example, damage 0 with stun off gives the fallback.
        if (!hit || !hit.enemyLogic) return fallback;
        string damage = hit.enemyDamage > 0 ? hit.enemyDamage + " ENEMY DMG" : "";
        string stun = hit.enemyStun && hit.enemyStunTime > 0f
            ? "STUN " + ItemHudText.Number(hit.enemyStunTime) + "s"
            : "";
        var text = ItemHudText.LineBelow(damage, stun);
        return text.Length > 0 ? text : fallback;
    }

    static string Category(Item item)
    {
        return item.itemType switch
        {
            SemiFunc.itemType.healthPack => "HEALTH PACK",
            SemiFunc.itemType.item_upgrade or SemiFunc.itemType.player_upgrade => "UPGRADE",
            SemiFunc.itemType.power_crystal => "CHARGING CRYSTAL",
            SemiFunc.itemType.pocket_cart => "POCKET CART",
            _ => item.itemType.ToString().Replace('_', ' ').ToUpperInvariant()
        };
    }

    static string UpgradeEffect(PhysGrabObject prop)
    {
        if (prop.GetComponent<ItemUpgradePlayerHealth>()) return "+20 MAX HP";
        if (prop.GetComponent<ItemUpgradePlayerEnergy>()) return "+10 MAX STAMINA";
        if (prop.GetComponent<ItemUpgradePlayerExtraJump>()) return "+1 EXTRA JUMP";
        if (prop.GetComponent<ItemUpgradePlayerGrabRange>()) return "+1 M GRAB RANGE";
        if (prop.GetComponent<ItemUpgradePlayerGrabStrength>()) return "+0.2 GRAB STRENGTH";
        if (prop.GetComponent<ItemUpgradePlayerGrabThrow>()) return "+0.3 THROW STRENGTH";
        if (prop.GetComponent<ItemUpgradePlayerSprintSpeed>()) return "+1 SPRINT SPEED";
        if (prop.GetComponent<ItemUpgradePlayerCrouchRest>()) return "CROUCH STAMINA REGEN\n+1/s STILL · +0.5/s MOVING";
        if (prop.GetComponent<ItemUpgradePlayerTumbleLaunch>()) return "+3 TUMBLE LAUNCH FORCE";
        if (prop.GetComponent<ItemUpgradeMapPlayerCount>()) return "SHOWS PLAYERS ON THE MAP";

        var stats = StatsManager.instance;
        if (prop.GetComponent<ItemUpgradePlayerTumbleClimb>())
        {
            // Level 0 means not yet unlocked. After that the bonus shrinks by a factor of 0.8 per
            // level: level 1 gives 2, level 2 gives 1.6 and level 3 gives 1.28.
            int level = UpgradeLevel(stats ? stats.playerUpgradeTumbleClimb : null);
            if (level == 0) return "UNLOCKS TUMBLE CLIMB";
            return "+" + ItemHudText.Number(2f * Mathf.Pow(0.8f, level - 1)) + " CLIMB STRENGTH";
        }
        if (prop.GetComponent<ItemUpgradePlayerTumbleWings>())
        {
            // Only the first purchase unlocks wings; every later level adds the same 0.25 s.
            return UpgradeLevel(stats ? stats.playerUpgradeTumbleWings : null) == 0
                ? "UNLOCKS TUMBLE WINGS\n1.25s WING TIME"
                : "+0.25s WING TIME";
        }
        if (prop.GetComponent<ItemUpgradeDeathHeadBattery>())
        {
            int level = UpgradeLevel(stats ? stats.playerUpgradeDeathHeadBattery : null);
            // The bonus is 5 times 0.95 to the power of the level: level 0 gives 5 and level 2
            // gives 4.5125.
            return "+" + ItemHudText.Number(5f * Mathf.Pow(0.95f, level)) + "s DEATH HEAD BATTERY";
        }
        return "";
    }

    /// <summary>
    /// Looks up the local player's level by Steam ID. A null dictionary, no local player, an empty
    /// ID, a missing entry or a level of zero or less all give 0.
    /// </summary>
    static int UpgradeLevel(System.Collections.Generic.Dictionary<string, int> levels)
    {
        if (levels == null) return 0;
        var player = SemiFunc.PlayerAvatarLocal();
        if (!player) return 0;
        string id = SemiFunc.PlayerGetSteamID(player);
        return !string.IsNullOrEmpty(id) && levels.TryGetValue(id, out int level) && level > 0 ? level : 0;
    }
}
