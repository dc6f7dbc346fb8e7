/*
 * Packs the held item into an immutable value with one tuple per kind; the tuples for other kinds
 * stay at default. SameAs compares every tuple by value, so a caller can detect an unchanged
 * snapshot.
 */
using MiteVik.ReactiveBeam;

namespace MiteVik.HeldItemHud;

/// <summary>
/// Typed read-only snapshot of the held item.
/// </summary>
internal readonly struct HeldItemInfo
{
    internal ItemKind Kind { get; }
    internal string? Name { get; }
    internal (MassBand Weight, FragilityTier Fragility, int? Value, int? Original) Valuable { get; }
    internal (int Projectiles, int? Damage, float? Cooldown, float? Range) Gun { get; }
    /// <summary>Type-specific rows; their meaning is decided by <see cref="Kind"/>.</summary>
    internal (string? Left, string? Right) Details { get; }
    private HeldItemInfo(ItemKind kind, string? name, (MassBand, FragilityTier, int?, int?) valuable,
        (int, int?, float?, float?) gun, (string?, string?) details = default) { Kind = kind; Name = name; Valuable = valuable; Gun = gun; Details = details; }

    /// <summary>
    /// The weakest-preset flag overrides the numeric tier, and the valuable's detail goes into the
    /// right details slot.
    /// </summary>
    internal static HeldItemInfo ForValuable(string name, float weight, float fragility,
        bool isWeakestPreset, int? current, int? original, string? detail = null) =>
        new(ItemKind.Valuable, name, (MassBands.GetBand(weight), isWeakestPreset ? FragilityTier.VeryFragile : GetFragilityTier(fragility), current, original), default, (null, detail));
    internal static HeldItemInfo ForGun(int projectiles, int? damage, float? cooldown, float? range, string? name = null) =>
        new(ItemKind.Gun, name, default, (projectiles, damage, cooldown, range));
    internal static HeldItemInfo ForEquipment(string name, string? left, string? right) => new(ItemKind.Equipment, name, default, default, (left, right));

    internal bool SameAs(HeldItemInfo other) =>
        Kind == other.Kind && Name == other.Name && Valuable == other.Valuable && Gun == other.Gun && Details == other.Details;

    /// <summary>
    /// Ranges are 0 to below 50 Sturdy, 50 to below 80 Normal, and 80 or more Fragile, so 65 is
    /// Normal. Negative, infinite or NaN values are Unknown.
    /// </summary>
    private static FragilityTier GetFragilityTier(float value) => value switch
    {
        >= 0f and < 50f => FragilityTier.Sturdy,
        >= 50f and < 80f => FragilityTier.Normal,
        >= 80f and < float.PositiveInfinity => FragilityTier.Fragile,
        _ => FragilityTier.Unknown
    };
}
