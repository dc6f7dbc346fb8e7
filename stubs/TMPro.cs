/*
 * Stand-in for TextMeshPro (TMPro): a UI text whose property changes mark it dirty, and a mesh
 * rebuild (ForceMeshUpdate, run by the host's part) that lays out one quad per visible character,
 * line by line, coloured with the gradient's corners, then raises OnPreRenderText. There are no
 * fonts: every glyph is a box 0.6 of the font size wide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public sealed class TMP_FontAsset : ScriptableObject { }
public enum FontStyles { Normal }
public enum FontWeight { Regular }
public enum TextAlignmentOptions { BottomLeft, BottomRight, MidlineRight, Center }
public enum TextWrappingModes { NoWrap }
public enum TextOverflowModes { Ellipsis }
[Flags] public enum TMP_VertexDataUpdateFlags { Vertices = 1, Colors32 = 2 }

public struct VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
{
    public Color topLeft = topLeft;
    public Color topRight = topRight;
    public Color bottomLeft = bottomLeft;
    public Color bottomRight = bottomRight;
}

public struct TMP_CharacterInfo
{
    public int index;
    public bool isVisible;
    public int materialReferenceIndex;
    public int vertexIndex;
}

public struct TMP_MeshInfo
{
    public Vector3[] vertices;
    public Color32[] colors32;
    public int vertexCount;
}

public sealed class TMP_TextInfo
{
    public int characterCount;
    public TMP_CharacterInfo[] characterInfo = [];
    public int materialCount;
    public TMP_MeshInfo[] meshInfo = [];

    public TMP_MeshInfo[] CopyMeshInfoVertexData() => meshInfo
        .Select(m => new TMP_MeshInfo { vertices = (Vector3[])m.vertices.Clone(), colors32 = (Color32[])m.colors32.Clone(), vertexCount = m.vertexCount })
        .ToArray();
}

public sealed class TextMeshProUGUI : Graphic
{
    public bool havePropertiesChanged { get; private set; }
    public TMP_TextInfo textInfo { get; private set; } = new();
    public event Action<TMP_TextInfo> OnPreRenderText;

    public string text { get; set { field = value; havePropertiesChanged = true; } } = "";
    public TMP_FontAsset font { get; set { field = value; havePropertiesChanged = true; } }
    public Material fontSharedMaterial { get; set { field = value; havePropertiesChanged = true; } }
    public FontStyles fontStyle { get; set { field = value; havePropertiesChanged = true; } }
    public FontWeight fontWeight { get; set { field = value; havePropertiesChanged = true; } }
    public float characterSpacing { get; set { field = value; havePropertiesChanged = true; } }
    public float wordSpacing { get; set { field = value; havePropertiesChanged = true; } }
    public float lineSpacing { get; set { field = value; havePropertiesChanged = true; } }
    public TextAlignmentOptions alignment { get; set { field = value; havePropertiesChanged = true; } }
    public Color color { get; set { field = value; havePropertiesChanged = true; } } = Color.white;
    public bool enableVertexGradient { get; set { field = value; havePropertiesChanged = true; } }
    public VertexGradient colorGradient { get; set { field = value; havePropertiesChanged = true; } }
    public bool enableAutoSizing { get; set { field = value; havePropertiesChanged = true; } }
    public float fontSizeMax { get; set { field = value; havePropertiesChanged = true; } }
    public float fontSizeMin { get; set { field = value; havePropertiesChanged = true; } }
    public float fontSize { get; set { field = value; havePropertiesChanged = true; } } = 36f;
    public TextWrappingModes textWrappingMode { get; set { field = value; havePropertiesChanged = true; } }
    public TextOverflowModes overflowMode { get; set { field = value; havePropertiesChanged = true; } }
    public bool richText { get; set { field = value; havePropertiesChanged = true; } } = true;
    public bool extraPadding { get; set { field = value; havePropertiesChanged = true; } }

    public void ForceMeshUpdate()
    {
        var width = fontSize * 0.6f;
        Color32[] corners = enableVertexGradient
            ? [colorGradient.bottomLeft, colorGradient.topLeft, colorGradient.topRight, colorGradient.bottomRight]
            : [color, color, color, color];
        var characters = new TMP_CharacterInfo[text.Length];
        var vertices = new List<Vector3>();
        var colors = new List<Color32>();
        float x = 0f, y = 0f;
        // Unlike TextMeshPro, rich text tags are not parsed, so each character of text, tags
        // included, becomes a glyph and counts in characterCount; alignment, spacing, wrapping and
        // auto-sizing are ignored too, and each line drops a fixed 1.2 of fontSize rather than the
        // font's line height.
        for (var i = 0; i < text.Length; i++)
        {
            var visible = !char.IsWhiteSpace(text[i]);
            characters[i] = new TMP_CharacterInfo { index = i, isVisible = visible, vertexIndex = vertices.Count };
            if (text[i] == '\n')
            {
                x = 0f;
                y -= fontSize * 1.2f;
                continue;
            }
            if (visible)
            {
                // Bottom-left, top-left, top-right, bottom-right, as the corners of the gradient.
                vertices.AddRange([new(x, y, 0f), new(x, y + fontSize, 0f), new(x + width, y + fontSize, 0f), new(x + width, y, 0f)]);
                colors.AddRange(corners);
            }
            x += width;
        }
        textInfo = new TMP_TextInfo
        {
            characterCount = text.Length,
            characterInfo = characters,
            materialCount = 1,
            meshInfo = [new TMP_MeshInfo { vertices = vertices.ToArray(), colors32 = colors.ToArray(), vertexCount = vertices.Count }]
        };
        havePropertiesChanged = false;
        OnPreRenderText?.Invoke(textInfo);
    }

    /// <summary>Nothing is drawn: the mesh in textInfo is what a renderer would take.</summary>
    public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
}
