/*
 * The presentation rules: columns for each kind, prefab names, number bounds, fragility tiers and
 * mass bands.
 */
using MiteVik.HeldItemHud;
using MiteVik.ReactiveBeam;
using Xunit;

namespace MiteVik.Tests;

public sealed class ItemHudTextTests
{
    [Fact]
    public void ValuableColumnsFloorTheLossAndDropEmptyLabels()
    {
        // A current $1,200 over an original $1,000 floors the loss at LOST $0 rather than going
        // negative; mass 0.5 reads LIGHT and fragility 60 reads NORMAL.
        Assert.Equal(("ORB\nLIGHT · NORMAL", "VALUE ($1,200 / $1,000)\nLOST $0"),
            ItemHudText.Columns(HeldItemInfo.ForValuable("Orb", 0.5f, 60f, false, 1200, 1000)));
        // Mass 0 and NaN fragility are both unknown, so no label line appears, and with no
        // original value there is neither a pair nor a loss line.
        Assert.Equal(("ORB", "VALUE $5"), ItemHudText.Columns(HeldItemInfo.ForValuable("Orb", 0f, float.NaN, false, 5, null)));
        // With no value at all, the right column is empty.
        Assert.Equal(("ORB\nFRAGILE", ""), ItemHudText.Columns(HeldItemInfo.ForValuable("Orb", -1f, 80f, false, null, null)));
    }

    [Fact]
    public void GunColumnsMultiplyWithoutOverflowShowZeroCooldownAndHideZeroRange()
    {
        // 2 × int.MaxValue prints whole as 4294967294, beyond int range; a zero cooldown is shown
        // but a zero range is not.
        Assert.Equal(("2 PELLETS   |   DMG 2147483647 EACH / 4294967294 MAX", "COOLDOWN 0s"),
            ItemHudText.Columns(HeldItemInfo.ForGun(2, int.MaxValue, 0f, 0f)));
        // A single projectile is named in the singular with no EACH or MAX part, and the name goes
        // on the first line.
        Assert.Equal(("PISTOL\n1 PROJECTILE   |   DMG 5", "RANGE 12.5m"),
            ItemHudText.Columns(HeldItemInfo.ForGun(1, 5, null, 12.5f, "Pistol")));
        // 0.333 is shown to two decimals, and a null damage drops the DMG part.
        Assert.Equal(("3 PELLETS", "COOLDOWN 0.33s"), ItemHudText.Columns(HeldItemInfo.ForGun(3, null, 0.333f, null)));
        // Zero pellets empty the left column despite a damage of 5, and a negative range is
        // hidden.
        Assert.Equal(("", ""), ItemHudText.Columns(HeldItemInfo.ForGun(0, 5, null, -1f)));
    }

    /// <summary>
    /// The clone suffix is matched without regard to case, a leading Item or Valuable_ plus one
    /// theme word is dropped, and an empty remainder becomes Held object.
    /// </summary>
    [Theory]
    [InlineData("Valuable_Manor_Vase(Clone)", "Vase")]
    [InlineData("Valuable_Manor_Wizard_Orb (clone)", "Wizard Orb")]
    [InlineData("Item Grenade Stun", "Grenade Stun")]
    [InlineData(" Cart_Medium ", "Cart Medium")]
    [InlineData("Valuable_(Clone)", "Held object")]
    public void PrefabNameDropsCloneSuffixAndOneThemePrefix(string prefab, string name) =>
        Assert.Equal(name, ItemHudText.PrefabName(prefab));

    [Fact]
    public void DollarsAndGunStatsKeepOnlyRepresentableValues()
    {
        // 1234.9 becomes 1234, while negative, NaN and 3e9, which is beyond int range, all give
        // null.
        Assert.Equal(1234, ItemHudText.DisplayDollars(1234.9f));
        Assert.Equal(0, ItemHudText.DisplayDollars(0f));
        Assert.Null(ItemHudText.DisplayDollars(-0.5f));
        Assert.Null(ItemHudText.DisplayDollars(float.NaN));
        Assert.Null(ItemHudText.DisplayDollars(3e9f));
        // Gun stats accept zero but reject negative, NaN and infinite values.
        Assert.Equal(0f, ItemHudText.ValidGunStat(0f));
        Assert.Null(ItemHudText.ValidGunStat(-1f));
        Assert.Null(ItemHudText.ValidGunStat(float.NaN));
        Assert.Null(ItemHudText.ValidGunStat(float.PositiveInfinity));
    }

    /// <summary>
    /// The edges at 50 and 80 belong to the more fragile tier, and the weakest preset forces
    /// VeryFragile even at 10.
    /// </summary>
    [Theory]
    [InlineData(49.99f, false, "Sturdy")]
    [InlineData(50f, false, "Normal")]
    [InlineData(79.99f, false, "Normal")]
    [InlineData(80f, false, "Fragile")]
    [InlineData(-1f, false, "Unknown")]
    [InlineData(float.NaN, false, "Unknown")]
    [InlineData(float.PositiveInfinity, false, "Unknown")]
    [InlineData(10f, true, "VeryFragile")]
    public void FragilityTiersAndTheWeakestPresetOverride(float fragility, bool weakest, string tier) =>
        Assert.Equal(tier, HeldItemInfo.ForValuable("Orb", 1f, fragility, weakest, null, null).Valuable.Fragility.ToString());

    /// <summary>
    /// The edges at 1, 4 and 8 each belong to the heavier band, while zero, NaN and infinity read
    /// Unknown.
    /// </summary>
    [Theory]
    [InlineData(0f, "Unknown")]
    [InlineData(0.99f, "Light")]
    [InlineData(1f, "Medium")]
    [InlineData(4f, "Heavy")]
    [InlineData(7.99f, "Heavy")]
    [InlineData(8f, "VeryHeavy")]
    [InlineData(float.NaN, "Unknown")]
    [InlineData(float.PositiveInfinity, "Unknown")]
    public void MassBandEdges(float mass, string band) => Assert.Equal(band, MassBands.GetBand(mass).ToString());
}
