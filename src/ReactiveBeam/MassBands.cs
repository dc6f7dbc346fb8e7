/*
 * Sorts a mass into a band: zero, negative, NaN or infinite give Unknown, then the cut-offs 1, 4
 * and 8 separate Light, Medium, Heavy and VeryHeavy.
 */
namespace MiteVik.ReactiveBeam;

internal static class MassBands
{
    internal static MassBand GetBand(float mass)
    {
        if (mass <= 0f || float.IsNaN(mass) || float.IsInfinity(mass)) return MassBand.Unknown;
        if (mass < 1f) return MassBand.Light;
        if (mass < 4f) return MassBand.Medium;
        if (mass < 8f) return MassBand.Heavy;
        return MassBand.VeryHeavy;
    }
}
