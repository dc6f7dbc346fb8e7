/*
 * Enumerations for an item's fragility tier and kind, plus a mass band in a separate namespace.
 */
namespace MiteVik.HeldItemHud
{
    internal enum FragilityTier
    {
        Unknown,
        Sturdy,
        Normal,
        Fragile,
        VeryFragile
    }

    internal enum ItemKind
    {
        None, Valuable, Gun, Equipment
    }
}

namespace MiteVik.ReactiveBeam
{
    internal enum MassBand
    {
        Unknown, Light, Medium, Heavy, VeryHeavy
    }
}
