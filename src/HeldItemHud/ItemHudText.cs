/*
 * Turns a HeldItemInfo into two text columns, each a name or label with an optional line below.
 * Helpers clean prefab names and validate numbers. All numbers are formatted with the invariant
 * culture.
 */
using System;
using System.Globalization;
using MiteVik.ReactiveBeam;

namespace MiteVik.HeldItemHud;

/// <summary>Pure presentation rules with no dependency on live Unity/game singleton state.</summary>
internal static class ItemHudText
{
    internal const string VeryFragileLabel = "VERY FRAGILE";
    private static readonly string[] LootThemePrefixes = ["Manor ", "Museum ", "Wizard ", "Arctic ", "Desert ", "McJannek ", "Sunstone "];

    /// <summary>
    /// "Valuable_Manor_Vase(Clone)" loses the clone suffix, becomes "Valuable Manor Vase", then
    /// drops "Valuable " and the first matching theme prefix, leaving "Vase". Only one theme prefix
    /// is removed, and an empty result becomes "Held object".
    /// </summary>
    internal static string PrefabName(string raw)
    {
        var trimmed = raw.Trim();
        if (trimmed.EndsWith("(Clone)", StringComparison.OrdinalIgnoreCase)) trimmed = trimmed[..^7].TrimEnd();
        trimmed = trimmed.Replace('_', ' ');
        if (trimmed.StartsWith("Valuable ", StringComparison.OrdinalIgnoreCase))
        {
            trimmed = trimmed["Valuable ".Length..];
            foreach (var prefix in LootThemePrefixes)
            {
                if (!trimmed.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
                trimmed = trimmed[prefix.Length..];
                break;
            }
        }
        else if (trimmed.StartsWith("Item ", StringComparison.OrdinalIgnoreCase)) trimmed = trimmed["Item ".Length..];
        return string.IsNullOrWhiteSpace(trimmed) ? "Held object" : trimmed.Trim();
    }

    internal static bool KnownWeight(float weight) => weight > 0f && !float.IsInfinity(weight);
    /// <summary>
    /// Casting truncates, so 1234.9 shows as 1234. Negative, NaN and too-large values give null.
    /// </summary>
    internal static int? DisplayDollars(float value) => value is >= 0f and < int.MaxValue ? (int)value : null;

    /// <summary>
    /// Cooldown and range must be finite and non-negative; NaN fails the comparison and gives null.
    /// </summary>
    internal static float? ValidGunStat(float value) => value >= 0f && !float.IsInfinity(value) ? value : null;

    internal static (string Left, string Right) Columns(HeldItemInfo item)
    {
        if (item.Kind == ItemKind.Valuable)
        {
            var (band, fragility, current, original) = item.Valuable;
            var weight = WeightLabel(band);
            var fragilityLabel = fragility switch
            {
                FragilityTier.Sturdy => "STURDY",
                FragilityTier.Normal => "NORMAL",
                FragilityTier.Fragile => "FRAGILE",
                FragilityTier.VeryFragile => VeryFragileLabel,
                _ => ""
            };
            // Weight and fragility are joined with a dot, and either one is dropped when its label
            // is empty.
            var left = weight == "" ? fragilityLabel : fragilityLabel == "" ? weight : $"{weight} · {fragilityLabel}";
            var right = current.HasValue ? $"VALUE {Money(current.Value)}" : "";
            // With both values known, the right column shows current over original and the loss,
            // floored at 0. A current value of 800 against an original of 1000 gives VALUE ($800 /
            // $1,000) and LOST $200.
            if (current.HasValue && original.HasValue)
                right = $"VALUE ({Money(current.Value)} / {Money(original.Value)})\nLOST {Money(Math.Max(0, original.Value - current.Value))}";
            // ForValuable requires a non-null name, so the null-forgiving read holds for
            // valuables.
            return (LineBelow(item.Name!.ToUpperInvariant(), left), LineBelow(right, item.Details.Right ?? ""));
        }

        if (item.Kind == ItemKind.Gun)
        {
            var (projectiles, damage, cooldown, range) = item.Gun;
            var left = projectiles > 1 ? $"{projectiles} PELLETS" : projectiles == 1 ? "1 PROJECTILE" : "";
            if (projectiles > 0 && damage.HasValue)
            {
                // Six pellets at 10 damage read DMG 10 EACH / 60 MAX. The long cast keeps the
                // product from overflowing int.
                var damageText = projectiles == 1 ? $"DMG {damage.Value}" : $"DMG {damage.Value} EACH / {(long)damage.Value * projectiles} MAX";
                left = $"{left}   |   {damageText}";
            }
            var right = cooldown.HasValue ? $"COOLDOWN {Number(cooldown.Value)}s" : "";
            // Cooldown shows even at zero, while range shows only when positive.
            var rangeText = range.HasValue && range.Value > 0 ? $"RANGE {Number(range.Value)}m" : "";
            return (LineBelow(item.Name?.ToUpperInvariant() ?? "", left), LineBelow(right, rangeText));
        }
        // Equipment puts its first detail under the name and its second detail alone in the right
        // column.
        return (LineBelow(item.Name?.ToUpperInvariant() ?? "", item.Details.Left ?? ""), item.Details.Right ?? "");
    }

    internal static string WeightLabel(MassBand weight) => weight switch
    {
        MassBand.Light => "LIGHT",
        MassBand.Medium => "MEDIUM",
        MassBand.Heavy => "HEAVY",
        MassBand.VeryHeavy => "VERY HEAVY",
        _ => ""
    };

    internal static string LineBelow(string first, string second) =>
        second.Length == 0 ? first : first.Length == 0 ? second : $"{first}\n{second}";

    private static string Money(int value) => "$" + value.ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// At most two decimals with no trailing zeros: 1.5 gives 1.5, and 0.333 gives 0.33.
    /// </summary>
    internal static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
