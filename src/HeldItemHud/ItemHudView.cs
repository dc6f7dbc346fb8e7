/*
 * Draws a two-column panel on the game's own HUD canvas describing the held item, driven each
 * frame by Show or FadeOut. Show builds the panel anew when the canvas it belongs to changes,
 * rewrites the text only when the item changes, and forces full opacity. FadeOut lowers opacity
 * over a quarter second and then hides. Both then reapply lens distortion correction to the
 * labels. Hide keeps the panel for reuse, while Dispose destroys it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace MiteVik.HeldItemHud;

internal sealed class ItemHudView : IDisposable
{
    private const float ReleaseFadeSeconds = 0.25f;
    /// <summary>
    /// Fallback gradient for the labels, used when the game's item info text has no readable
    /// gradient.
    /// </summary>
    private static readonly VertexGradient PickupGradient = new(
        new Color32(255, 249, 0, 255), new Color32(245, 255, 0, 255),
        new Color32(255, 110, 0, 255), new Color32(255, 87, 0, 255));

    /// <summary>
    /// Reads the game's private originalGradient field on ItemInfoUI so the columns can reuse its
    /// coloring.
    /// </summary>
    private readonly AccessTools.FieldRef<ItemInfoUI, VertexGradient> originalItemGradient =
        AccessTools.FieldRefAccess<ItemInfoUI, VertexGradient>("originalGradient");

    private GameObject? panel;
    private RectTransform? nativeHud;
    private CanvasGroup? opacity;
    private ItemHudLabel? left, right;
    private Camera? hudCamera;
    private PostProcessLayer? postProcessing;
    /// <summary>
    /// Last item whose text was written; valid only while hasItem is true.
    /// </summary>
    private HeldItemInfo previous;
    private bool hasItem;

    internal void Show(RectTransform nativeCanvas, HeldItemInfo item)
    {
        // A destroyed panel also tests false here, so a rebuilt or swapped game canvas leads to a
        // fresh panel.
        if (!panel || nativeHud != nativeCanvas)
            Create(nativeCanvas);

        bool veryFragile = item.Valuable.Fragility == FragilityTier.VeryFragile;
        if (!hasItem || !previous.SameAs(item))
        {
            (string itemText, string statsText) = ItemHudText.Columns(item);
            left!.SetText(itemText, veryFragile);
            right!.SetText(statsText, false);
            previous = item;
            hasItem = true;
        }

        opacity!.alpha = 1f;
        if (!panel!.activeSelf)
            panel.SetActive(true);
        UpdateLensCorrection();
        if (veryFragile)
            left!.Pulse(Time.unscaledTime);
    }

    internal void FadeOut(RectTransform? nativeCanvas, float elapsed)
    {
        if (!hasItem)
            return;
        // If the canvas is gone or replaced during release, the panel hides at once rather than
        // fading on the wrong canvas.
        if (!panel || nativeHud != nativeCanvas)
        {
            Hide();
            return;
        }
        // The step is elapsed divided by the fade time. At 0.05 seconds per frame, alpha falls by
        // 0.2 and reaches 0 after five frames.
        opacity!.alpha = Mathf.MoveTowards(opacity.alpha, 0f, elapsed / ReleaseFadeSeconds);
        if (opacity.alpha <= 0f)
        {
            Hide();
            return;
        }
        UpdateLensCorrection();
    }

    internal void Hide()
    {
        if (panel && panel!.activeSelf)
            panel.SetActive(false);
        hasItem = false;
    }

    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Created column transform parents every nested control; native lifecycle owns cleanup.")]
    private void Create(RectTransform nativeCanvas)
    {
        Dispose();
        nativeHud = nativeCanvas;
        panel = new GameObject("telvoza Held Item HUD", typeof(RectTransform), typeof(CanvasGroup));
        panel.SetActive(false);
        panel.layer = nativeCanvas.gameObject.layer;
        var root = (RectTransform)panel.transform;
        root.SetParent(nativeCanvas, false);
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.offsetMin = root.offsetMax = Vector2.zero;
        opacity = panel.GetComponent<CanvasGroup>();
        opacity.interactable = false;
        opacity.blocksRaycasts = false;

        ItemInfoUI? itemInfo = ItemInfoUI.instance;
        var template = itemInfo
            ? itemInfo!.GetComponent<TextMeshProUGUI>()
            : null;
        if (!template)
            template = nativeCanvas.GetComponentInChildren<TextMeshProUGUI>(true);
        VertexGradient gradient = itemInfo
            ? originalItemGradient(itemInfo!)
            : default;
        // With no ItemInfoUI the gradient is default, and its zero alpha selects the fallback.
        if (gradient.topLeft.a <= 0f)
            gradient = PickupGradient;
        left = CreateColumn(root, template, gradient, true);
        right = CreateColumn(root, template, gradient, false);
    }

    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Column is owned by panel once parented; OnDestroy tears the whole tree.")]
    private static ItemHudLabel CreateColumn(
        RectTransform parent,
        TextMeshProUGUI? template,
        VertexGradient gradient,
        bool isLeft)
    {
        var container = new GameObject(isLeft ? "Left item stats" : "Right item stats",
            typeof(RectTransform))
        { layer = parent.gameObject.layer };
        var root = (RectTransform)container.transform;
        root.SetParent(parent, false);
        // The left column spans 0.118 to 0.405 of canvas width and the right column 0.595 to
        // 0.882, mirrored about the centre.
        root.anchorMin = new Vector2(isLeft ? .118f : .595f, 0f);
        root.anchorMax = new Vector2(isLeft ? .405f : .882f, 0f);
        root.offsetMin = new Vector2(0f, 8f);
        root.offsetMax = new Vector2(0f, 65f);
        TextAlignmentOptions alignment = isLeft
            ? TextAlignmentOptions.BottomLeft
            : TextAlignmentOptions.BottomRight;
        return new ItemHudLabel(root, template, gradient, alignment);
    }

    private void UpdateLensCorrection()
    {
        if (!hudCamera && CameraOverlay.instance)
        {
            hudCamera = CameraOverlay.instance.GetComponent<Camera>();
            postProcessing = CameraOverlay.instance.GetComponent<PostProcessLayer>();
        }
        // No lens settings are read when rendering in stereo, or while the post layer is inactive
        // or its bundles are not yet set up.
        LensDistortion? lens = hudCamera && !hudCamera!.stereoEnabled && postProcessing &&
            postProcessing!.isActiveAndEnabled && postProcessing.haveBundlesBeenInited
            ? postProcessing.GetSettings<LensDistortion>() : null;
        var correction = new HudLensCorrection(lens);
        // The labels receive the camera's view-projection matrix only while correction is active,
        // and identity otherwise.
        Matrix4x4 projection = correction.IsActive
            ? hudCamera!.projectionMatrix * hudCamera.worldToCameraMatrix
            : Matrix4x4.identity;
        left!.UpdateLens(correction, projection);
        right!.UpdateLens(correction, projection);
    }

    public void Dispose()
    {
        // Clearing every reference and hasItem makes the next Show rebuild everything and stops
        // FadeOut from acting.
        if (panel)
            UnityEngine.Object.Destroy(panel);
        panel = null;
        nativeHud = null;
        opacity = null;
        left = right = null;
        hudCamera = null;
        postProcessing = null;
        hasItem = false;
    }
}
