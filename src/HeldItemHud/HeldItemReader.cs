/*
 * Reads what the local player is holding each time TryRead is called and condenses it into a
 * HeldItemInfo for one of three kinds: gun, valuable or equipment. Component lookups, the display
 * name and the equipment detail text are cached per grabbed object. They are rebuilt only when the
 * held object changes, so repeated calls on the same object just read live fields. Private game
 * fields are read through Harmony field references built once per reader. Losing the grab clears
 * every cached component, so no stale reference carries over into the next grab.
 */
using HarmonyLib;
using MiteVik.ReactiveBeam;
using UnityEngine;

namespace MiteVik.HeldItemHud;

/// <summary>
/// Extracts a normalized read-only snapshot from the game's held-object hierarchy.
/// </summary>
internal sealed class HeldItemReader
{
    private const string WeakestDurabilityPreset = "Durability Weak";

    private readonly AccessTools.FieldRef<PhysGrabber, PhysGrabObject> held =
        AccessTools.FieldRefAccess<PhysGrabber, PhysGrabObject>("grabbedPhysGrabObject");
    private readonly AccessTools.FieldRef<ValuableObject, float> currentValue =
        AccessTools.FieldRefAccess<ValuableObject, float>("dollarValueCurrent");
    private readonly AccessTools.FieldRef<ValuableObject, float> originalValue =
        AccessTools.FieldRefAccess<ValuableObject, float>("dollarValueOriginal");
    private readonly AccessTools.FieldRef<ValuableObject, bool> valueReady =
        AccessTools.FieldRefAccess<ValuableObject, bool>("dollarValueSet");
    private readonly AccessTools.FieldRef<ItemAttributes, string> itemName =
        AccessTools.FieldRefAccess<ItemAttributes, string>("cachedItemName");
    private readonly AccessTools.FieldRef<ItemAttributes, bool> promptDisabled =
        AccessTools.FieldRefAccess<ItemAttributes, bool>("disableUI");

    private PhysGrabObject? lastHeld;
    private ValuableObject? valuable;
    private PhysGrabObjectImpactDetector? impactDetector;
    private ItemAttributes? attributes;
    private ItemGun? gun;
    private ItemGunBullet? projectile;
    private ItemBattery? battery;
    private string name = "Held object";
    private (string? Left, string? Right) equipment;
    private string? valuableDetail;

    internal bool TryRead(out HeldItemInfo info)
    {
        info = default;
        var grabber = PhysGrabber.instance;
        var grabbed = grabber && grabber.isLocal && grabber.grabbed ? held(grabber) : null;
        // Rejects each of these cases: no grabber, a grabber that is not local, nothing grabbed, a
        // null or destroyed object, and a dead object. Clearing the caches here means grabbing the
        // same object again later repeats the full lookup.
        if (grabbed == null || !grabbed || grabbed.dead)
        {
            lastHeld = null; valuable = null; impactDetector = null;
            attributes = null; gun = null; projectile = null; battery = null;
            return false;
        }

        // Reference comparison: while the same object stays held, the lookups below are skipped
        // and only live fields are read.
        if (lastHeld != grabbed)
        {
            lastHeld = grabbed;

            // Cache component discovery; do not allocate or search from Update after a new grab.
            valuable = grabbed.GetComponent<ValuableObject>();
            // The impact detector is only needed for a valuable's fragility, so it is not looked
            // up for other objects.
            impactDetector = valuable ? grabbed.GetComponent<PhysGrabObjectImpactDetector>() : null;
            attributes = grabbed.GetComponent<ItemAttributes>();
            gun = grabbed.GetComponent<ItemGun>();
            projectile = gun && gun.bulletPrefab ? gun.bulletPrefab.GetComponent<ItemGunBullet>() : null;

            var template = attributes && attributes.item ? attributes.item : null;
            var cached = attributes ? itemName(attributes) : null;
            // Name priority is the cached item name, then the item template's name, then the
            // cleaned prefab name.
            name = !string.IsNullOrWhiteSpace(cached) ? cached! : template && !string.IsNullOrWhiteSpace(template.itemName) ? template.itemName : ItemHudText.PrefabName(grabbed.gameObject.name);
            // Equipment text and the battery apply only to objects that are neither guns nor
            // valuables. Every other object gets empty columns and no battery.
            equipment = !gun && !valuable ? HeldEquipment.Read(grabbed, template) : ("", "");
            battery = !gun && !valuable ? grabbed.GetComponent<ItemBattery>() : null;
            valuableDetail = valuable ? HeldEquipment.ValuableDetail(grabbed) : null;
        }

        // Cached costs a couple reference checks; the visibility setting still has to win.
        var visibleName = attributes && !promptDisabled(attributes) ? null : name;

        if (gun)
        {
            HurtCollider? hurtCollider = projectile && projectile.hasHurtCollider ? projectile.hurtCollider : null;
            // Damage is reported only when the projectile's hurt collider has enemy logic,
            // otherwise it is null. With no projectile component the count is 0, so no projectile
            // text appears.
            int? damage = hurtCollider && hurtCollider.enemyLogic ? hurtCollider.enemyDamage : null;
            info = HeldItemInfo.ForGun(projectile ? gun.numberOfBullets : 0, damage,
                ItemHudText.ValidGunStat(gun.shootCooldown), ItemHudText.ValidGunStat(gun.gunRange),
                visibleName);
            return true;
        }

        var weight = grabbed.massOriginal;
        // A weight that is zero, negative or infinite falls back to the rigidbody mass when one
        // exists.
        if (!ItemHudText.KnownWeight(weight) && grabbed.rb)
        {
            weight = grabbed.rb.mass; // rare fallback: massOriginal is initialized after Awake/Start
        }

        if (valuable)
        {
            // Both dollar values stay null until the game marks the value as set. A missing
            // detector gives NaN fragility, which maps to the Unknown tier. The weakest durability
            // preset overrides the tier with VeryFragile.
            var ready = valueReady(valuable);
            var fragility = impactDetector ? impactDetector.fragility : float.NaN;
            var durabilityPreset = valuable.durabilityPreset;
            var veryFragile = durabilityPreset && durabilityPreset.name == WeakestDurabilityPreset;
            info = HeldItemInfo.ForValuable(name, weight, fragility, veryFragile,
                ready ? ItemHudText.DisplayDollars(currentValue(valuable)) : null,
                ready ? ItemHudText.DisplayDollars(originalValue(valuable)) : null,
                valuableDetail);
            return true;
        }

        var (left, right) = equipment;
        // With no equipment text in either column, the left column shows the weight band and the
        // name is forced visible.
        if (left.Length == 0 && right.Length == 0)
        {
            left = ItemHudText.WeightLabel(MassBands.GetBand(weight));
            visibleName = name;
        }
        // Charge is added only for an active battery that has visuals and a life within 0..100. It
        // is rounded to a whole percent, so 57.6 becomes CHARGE 58% on a new line under the right
        // column.
        if (battery && battery.hasBatteryVisuals && battery.batteryActive && battery.batteryLife >= 0f && battery.batteryLife <= 100f)
        {
            right = ItemHudText.LineBelow(right, $"CHARGE {Mathf.RoundToInt(battery.batteryLife)}%");
        }
        info = HeldItemInfo.ForEquipment(visibleName, left, right);
        return true;
    }
}
