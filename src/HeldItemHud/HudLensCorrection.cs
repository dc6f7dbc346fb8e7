/*
 * Precomputes lens distortion coefficients from a LensDistortion setting and moves viewport points
 * the way that distortion would. Labels can then be pre-warped to follow the effect. Whenever the
 * effect is missing, disabled or has no effect, the constructor leaves the struct at its default
 * inactive state, and Adjust returns points unchanged.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace MiteVik.HeldItemHud;

/// <summary>
/// Mirrors PostProcessing's gameplay LensDistortion mapping for HUD billboards whose source is in front of the lower camera.
/// </summary>
internal readonly struct HudLensCorrection
{
    private static readonly Vector2 ViewportCenter = new(0.5f, 0.5f);
    private const float Strength = 0.66f;
    private const float ViewportMargin = 0.006f;
    private readonly float theta;
    private readonly float sigma;
    private readonly float scale;
    private readonly bool positive;
    private readonly Vector2 center;
    private readonly Vector2 axes;

    internal bool IsActive => theta > 0f;

    internal HudLensCorrection(LensDistortion? lens)
    {
        this = default;
        if (!lens || !lens.active || !lens.enabled.value ||
            Mathf.Approximately(lens.intensity.value, 0f) ||
            lens.intensityX.value <= 0f && lens.intensityY.value <= 0f || lens.scale.value <= 0f) return;

        // Matches the installed shaders' Brown-Conrady coefficients (v1 / 360, then x1.6).
        theta = Mathf.Deg2Rad * Mathf.Min(160f, 1.6f * Mathf.Max(Mathf.Abs(lens.intensity.value), 1f));
        // For intensity -30, theta is 48 degrees (about 0.838 rad) and sigma = 2·tan(theta/2) ≈
        // 0.89.
        sigma = 2f * Mathf.Tan(theta * 0.5f);
        scale = 1f / lens.scale.value;
        positive = lens.intensity.value > 0f;
        center = new Vector2(lens.centerX.value, lens.centerY.value); // dead center cancels by symmetry
        axes = new Vector2(Mathf.Max(lens.intensityX.value, 0.0001f), Mathf.Max(lens.intensityY.value, 0.0001f));
    }

    /// <summary>
    /// Sigma is left out because it is derived from theta.
    /// </summary>
    internal bool SameAs(HudLensCorrection other) => theta == other.theta && scale == other.scale &&
        positive == other.positive && center == other.center && axes == other.axes;

    internal Vector2 Adjust(Vector2 viewport)
    {
        if (!IsActive) return viewport;

        // Viewport 0..1 is already screen 0..4:3, the basis the stock shader uses.
        var point = (viewport - ViewportCenter) * scale + ViewportCenter;
        var v = Vector2.Scale(axes, point - ViewportCenter - center);
        var radius = v.magnitude;
        if (radius > 1e-5f)
        {
            // Positive intensity pushes points outward with tan, capped just below pi/2 to stay
            // off tan's pole. Negative intensity pulls them inward with atan.
            var rt = positive
                ? Mathf.Tan(Mathf.Min(radius * theta, Mathf.PI * 0.49f)) / sigma
                : Mathf.Atan(radius * sigma) / theta;
            point += v * (rt / radius - 1f);
        }

        // Only 66% of the full displacement is applied.
        var shift = (point - viewport) * Strength;

        // The correction must never drag the projected row itself across the 0.6% edge margins.
        var travel = Mathf.Clamp01(Mathf.Min(AvailableTravel(viewport.x, shift.x), AvailableTravel(viewport.y, shift.y)));
        // Scaling both axes by the same fraction keeps the shift's direction.
        return viewport + shift * travel;
    }

    /// <summary>
    /// Returns the fraction of the shift that keeps the position inside [0.006, 0.994]. At x 0.99
    /// with a shift of 0.02 it is 0.2. A point already past the margin gives a negative value,
    /// which the caller clamps to 0.
    /// </summary>
    private static float AvailableTravel(float position, float shift)
    {
        if (shift > 0f) return (0.994f - position) / shift;
        if (shift < 0f) return (position - ViewportMargin) / -shift;
        return 1f;
    }
}
