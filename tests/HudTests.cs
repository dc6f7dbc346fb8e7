/*
 * The panel's life on the HUD and the lens correction it follows: the cases that hide it at once,
 * a swapped canvas, rewriting only on change, and when the correction is off or clamped.
 */
using System;
using MiteVik.HeldItemHud;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace MiteVik.Tests;

public sealed class HudTests
{
    /// <summary>
    /// Each state must hide the panel on the very next frame, and an alpha still at 1 shows that no
    /// fade was started.
    /// </summary>
    [Theory]
    [InlineData("hidden HUD")]
    [InlineData("hide parent off")]
    [InlineData("no run")]
    [InlineData("main menu")]
    [InlineData("paused")]
    public void PanelHidesAtOnceWithoutFading(string state)
    {
        using var scene = new Scene();
        scene.Show(scene.Held("Item Box"));
        // The default arm covers paused by setting Time.timeScale to zero.
        Action change = state switch
        {
            "hidden HUD" => () => scene.Hud.hidden = true,
            "hide parent off" => () => scene.Hud.hideParent.SetActive(false),
            "no run" => () => UnityEngine.Object.Destroy(scene.Run.gameObject),
            "main menu" => () => scene.Run.mainMenuCurrent = true,
            _ => () => Time.timeScale = 0f
        };
        change();
        scene.Frame();
        Assert.False(scene.Panel!.gameObject.activeSelf);
        Assert.Equal(1f, scene.Alpha);
    }

    [Fact]
    public void ANewCanvasGetsANewPanelAndAReleaseOnTheOldOneHidesAtOnce()
    {
        using var scene = new Scene();
        var held = scene.Held("Item Box");
        scene.Show(held);
        var old = scene.Panel!;
        // Swapping the canvas destroys the old panel, so the destroyed Unity object tests false,
        // and a new active panel takes its place.
        scene.Canvas = scene.NewCanvas();
        scene.Frame();
        Assert.False(old);
        Assert.True(scene.Panel!.gameObject.activeSelf);

        var fading = scene.Panel;
        // Swapping the canvas and releasing in the same frame hides the fading panel at once and
        // builds no new panel.
        scene.Canvas = scene.NewCanvas();
        scene.Grabber.grabbed = false;
        scene.Frame();
        Assert.False(fading.gameObject.activeSelf);
        Assert.Null(scene.Panel);
    }

    [Fact]
    public void TextIsRewrittenOnlyWhenTheHeldItemChanges()
    {
        using var scene = new Scene();
        var held = scene.Held("Item Box");
        var valuable = held.gameObject.AddComponent<ValuableObject>();
        // The value only counts once dollarValueSet is true.
        Scene.Set(valuable, "dollarValueSet", true);
        scene.Show(held);
        // A second LateUpdate with nothing changed must leave the text untouched.
        scene.Plugin.SendMessage("LateUpdate");
        Assert.False(scene.Right.havePropertiesChanged);
        // A new dollar value is a change, so the text is rewritten.
        Scene.Set(valuable, "dollarValueCurrent", 50f);
        scene.Plugin.SendMessage("LateUpdate");
        Assert.True(scene.Right.havePropertiesChanged);
        Assert.StartsWith("VALUE ($50 /", scene.Right.text);
    }

    [Fact]
    public void LensCorrectionIsOffWithoutAnActiveVisibleEffect()
    {
        // Each case alone turns the correction off: inactive, disabled, zero intensity, an X
        // multiplier of zero even with Y nonzero, or zero scale.
        Action<LensDistortion>[] cases =
        [
            l => l.active = false, l => l.enabled.value = false, l => l.intensity.value = 0f,
            l => (l.intensityX.value, l.intensityY.value) = (0f, -1f), l => l.scale.value = 0f
        ];
        // A missing lens leaves the correction off as well.
        Assert.False(new HudLensCorrection(null).IsActive);
        foreach (var change in cases)
        {
            var lens = new LensDistortion();
            lens.enabled.value = true;
            lens.intensity.value = 40f;
            Assert.True(new HudLensCorrection(lens).IsActive);
            change(lens);
            var correction = new HudLensCorrection(lens);
            Assert.False(correction.IsActive);
            // While off, Adjust hands back its input unchanged.
            Assert.Equal(new Vector2(0.9f, 0.2f), correction.Adjust(new Vector2(0.9f, 0.2f)));
        }
    }

    [Fact]
    public void LensCorrectionStopsAtTheEdgeMargins()
    {
        var lens = new LensDistortion();
        lens.enabled.value = true;
        lens.intensity.value = -30f;
        lens.scale.value = 0.5f;
        var correction = new HudLensCorrection(lens);

        // With intensity -30 and scale 0.5, x 0.99 is pushed out to 0.994, while x 0.997 comes
        // back exactly as given.
        var moved = correction.Adjust(new Vector2(0.99f, 0.5f));
        Assert.Equal(0.994f, moved.x, 5);
        Assert.Equal(0.5f, moved.y, 5);
        Assert.Equal(new Vector2(0.997f, 0.5f), correction.Adjust(new Vector2(0.997f, 0.5f)));
        // Near the bottom edge, y 0.02 ends at 0.006 and x is pulled inward below 0.3.
        var low = correction.Adjust(new Vector2(0.3f, 0.02f));
        Assert.Equal(0.006f, low.y, 5);
        Assert.True(low.x < 0.3f);
    }
}
