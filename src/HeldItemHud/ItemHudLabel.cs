/*
 * Drives one TextMeshPro label that copies font settings from a template, warps its vertices to
 * follow lens distortion, and recolors a trailing warning suffix. Each time TMP rebuilds the text
 * mesh, PrepareText snapshots the uncorrected vertices and then applies both effects. Between
 * rebuilds, UpdateLens re-warps from that snapshot and Pulse rewrites only the suffix colors, each
 * pushing just the vertex data it changed. The snapshot is the shared state that stops the warp
 * from stacking frame over frame.
 */
using System;
using TMPro;
using UnityEngine;

namespace MiteVik.HeldItemHud;

/// <summary>
/// A font/layout clone of the game's item info label with lens correction and a pulsing very-fragile suffix.
/// </summary>
internal sealed class ItemHudLabel
{
    private readonly TextMeshProUGUI face;
    private readonly VertexGradient gradient;
    private HudLensCorrection correction;
    private TMP_MeshInfo[]? originalMesh;
    /// <summary>
    /// Character index where the pulsing suffix begins, or -1 for none.
    /// </summary>
    private int pulseStart = -1;
    private float brightness = 1f;
    /// <summary>
    /// Local-to-clip transform for the current correction. It stays at identity while the
    /// correction is inactive, so comparisons remain stable.
    /// </summary>
    private Matrix4x4 localToClip = Matrix4x4.identity;
    private Matrix4x4 clipToLocal = Matrix4x4.identity;

    internal ItemHudLabel(RectTransform area, TextMeshProUGUI? template, VertexGradient gradient,
        TextAlignmentOptions alignment)
    {
        this.gradient = gradient;
        // Add a private clone instead of touching the template's TMP face.
        face = area.gameObject.AddComponent<TextMeshProUGUI>();
        if (template)
        {
            face.font = template.font;
            face.fontSharedMaterial = template.fontSharedMaterial;
            face.fontStyle = template.fontStyle;
            face.fontWeight = template.fontWeight;
            face.characterSpacing = template.characterSpacing;
            face.wordSpacing = template.wordSpacing;
            face.lineSpacing = template.lineSpacing;
        }
        face.alignment = alignment;
        face.color = Color.white; // vertex gradient multiplies this to give the color
        face.enableVertexGradient = true;
        face.colorGradient = gradient;
        face.enableAutoSizing = true;

        // Auto-size between 15px and 10px.
        face.fontSizeMax = 15f;
        face.fontSizeMin = 10f;
        face.fontSize = 15f;
        // No wrapping: text that still does not fit at 10px is cut off with an ellipsis.
        face.textWrappingMode = TextWrappingModes.NoWrap;
        face.overflowMode = TextOverflowModes.Ellipsis;
        face.richText = false; // item names are plain text; never interpret them as tags
        face.raycastTarget = false;
        // Runs on every TMP mesh rebuild, before the mesh is used for drawing.
        face.OnPreRenderText += PrepareText;
    }

    internal void UpdateLens(HudLensCorrection next, Matrix4x4 viewProjection)
    {
        // Returns early when neither the correction nor the label's clip transform has changed.
        var matrix = next.IsActive ? viewProjection * face.transform.localToWorldMatrix : Matrix4x4.identity;
        if (next.SameAs(correction) && matrix == localToClip) return;
        correction = next;
        localToClip = matrix;
        clipToLocal = matrix.inverse;
        // When the text is dirty or no mesh has been snapshotted yet, the next rebuild applies the
        // new correction through PrepareText.
        if (face.havePropertiesChanged || originalMesh == null) return; // preprocessing will handle it
        ApplyLensCorrection(face.textInfo);
        face.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
    }

    private void PrepareText(TMP_TextInfo info)
    {
        // Remember the canonical untouched TMP mesh. Never correct last frame's output in place.
        originalMesh = info.CopyMeshInfoVertexData();
        if (correction.IsActive) ApplyLensCorrection(info);
        ApplyWarningColor(info); // recolors the very-fragile suffix
    }

    private void ApplyLensCorrection(TMP_TextInfo info)
    {
        for (var material = 0; material < info.materialCount; material++)
        {
            var from = originalMesh![material].vertices;
            var to = info.meshInfo[material].vertices;
            var count = info.meshInfo[material].vertexCount;
            // Always writes from the snapshot, so an inactive correction restores the original
            // vertices instead of leaving the last warp in place.
            if (!correction.IsActive) Array.Copy(from, to, count);
            else for (var i = 0; i < count; i++) to[i] = CorrectVertex(from[i]);
        }
    }

    private Vector3 CorrectVertex(Vector3 vertex)
    {
        // Takes the vertex through clip space and the perspective divide into viewport space,
        // adjusts it, then reverses both steps keeping the original w and depth. A vertex with
        // near-zero w is returned as is.
        var clip = localToClip * new Vector4(vertex.x, vertex.y, vertex.z, 1f);
        if (Mathf.Abs(clip.w) < 1e-5f) return vertex;
        var viewport = new Vector2(clip.x / clip.w * 0.5f + 0.5f, clip.y / clip.w * 0.5f + 0.5f);
        var corrected = correction.Adjust(viewport);
        clip.x = (corrected.x * 2f - 1f) * clip.w;
        clip.y = (corrected.y * 2f - 1f) * clip.w;
        var local = clipToLocal * clip;
        return new Vector3(local.x / local.w, local.y / local.w, local.z / local.w);
    }

    internal void SetText(string text, bool pulseVeryFragile = false)
    {
        // Precondition: when pulsing, the text must end with VeryFragileLabel. For a 20-character
        // text, the 12-character label starts at index 8.
        pulseStart = pulseVeryFragile ? text.Length - ItemHudText.VeryFragileLabel.Length : -1;
        face.text = text;
    }

    /// <summary>Pulses the brightness of the very-fragile suffix.</summary>
    internal void Pulse(float time)
    {
        // Brightness swings between 0.76 and 1.0 with a 1.4-second period.
        brightness = 0.88f + 0.12f * Mathf.Sin(time * (2f * Mathf.PI / 1.4f));
        if (face.havePropertiesChanged) return; // the preprocess callback already incorporates it
        ApplyWarningColor(face.textInfo);
        face.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }

    private void ApplyWarningColor(TMP_TextInfo info)
    {
        if (pulseStart < 0) return;
        var bl = Shade(gradient.bottomLeft);
        var tl = Shade(gradient.topLeft);
        var tr = Shade(gradient.topRight);
        var br = Shade(gradient.bottomRight);
        // The suffix is final, so inspect only its trailing characters rather than TMP's full buffer.
        for (var i = info.characterCount - 1; i >= 0; i--)
        {
            var character = info.characterInfo[i];
            // Characters are walked from the end, and the loop stops at the first one before the
            // suffix. Invisible characters such as spaces have no quad, so they are skipped.
            if (character.index < pulseStart) break;
            if (!character.isVisible) continue;
            var colors = info.meshInfo[character.materialReferenceIndex].colors32;
            var v = character.vertexIndex;
            // Each visible glyph has four vertices in bottom-left, top-left, top-right,
            // bottom-right order, matching the gradient corners.
            colors[v] = bl; colors[v + 1] = tl; colors[v + 2] = tr; colors[v + 3] = br;
        }
    }

    /// <summary>
    /// Dims RGB by the current brightness while keeping alpha.
    /// </summary>
    private Color32 Shade(Color color) =>
        new Color(color.r * brightness, color.g * brightness, color.b * brightness, color.a);
}
