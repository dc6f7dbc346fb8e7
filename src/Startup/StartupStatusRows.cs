/*
 * At run time, the code patches the build label's Start through its own Harmony instance. On the
 * main menu of a build whose label ends in [MODDED], it then shows a row reading the display name
 * plus ACTIVE or FAILED in a list at the page's top right. Register has to run before the label
 * starts. It stores the plugin id as the row name, the display text, a result callback and a
 * logger. Unregister removes the patch and the row. Rows are found by name, so later Start calls
 * update the existing row instead of adding another.
 */
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiteVik.Startup;

// Once the main menu's build label reports a modded game, a row in a list on
// the main page shows whether the mod started.
internal static class StartupStatusRows
{
    const string ListName = "telvoza startup status list";
    /// <summary>
    /// The plugin id doubles as the row object's name, which lets Show find a row made on an
    /// earlier call.
    /// </summary>
    static string rowName = "";
    static string displayName = "";
    static Harmony patch;
    static ManualLogSource log;
    static System.Func<bool> started;
    static TextMeshProUGUI label;

    internal static void Register(string pluginGuid, string display,
        System.Func<bool> readResult, ManualLogSource logger)
    {
        // The lookup happens first, so a missing Start throws before any state is stored or any
        // patch is applied.
        var start = AccessTools.Method(typeof(BuildName), "Start")
            ?? throw new System.MissingMethodException(nameof(BuildName), "Start");
        rowName = pluginGuid;
        displayName = display;
        log = logger;
        started = readResult;
        // A separate Harmony id lets Unregister remove this patch alone.
        patch = new Harmony(pluginGuid + ".startup-status");
        patch.Patch(start, postfix: new HarmonyMethod(typeof(StartupStatusRows), nameof(Show)));
    }

    internal static void Unregister()
    {
        patch?.UnpatchSelf();
        // Only the row is destroyed; the list object stays on the page.
        if (label) Object.Destroy(label.gameObject);
        patch = null;
        label = null;
        log = null;
        started = null;
    }

    static void Show(BuildName __instance)
    {
        try
        {
            if (!RunManager.instance || !SemiFunc.IsMainMenu()) return;
            var build = __instance.GetComponent<TextMeshProUGUI>();
            var main = __instance.GetComponentInParent<MenuPageMain>();
            // The row appears only when the build text ends with [MODDED], compared without regard
            // to case.
            if (!build || !main || !build.text.EndsWith("[MODDED]", System.StringComparison.OrdinalIgnoreCase))
                return;

            var list = GetList((RectTransform)main.transform);
            var existing = list.Find(rowName);
            // An existing row is reused and restyled instead of being created again.
            label = existing ? existing.GetComponent<TextMeshProUGUI>() : CreateRow(list, build);
            // A missing callback counts as not started, so the row reads FAILED.
            bool active = started?.Invoke() ?? false;
            label.text = displayName + (active ? " ACTIVE" : " FAILED");
            label.color = active
                ? new Color32(173, 213, 139, 255)
                : new Color32(246, 139, 123, 255);
        }
        catch (System.Exception ex)
        {
            // Failures are logged as warnings instead of being thrown out of the patched Start.
            log?.LogWarning($"Could not show the {displayName} startup status: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns the page's status list and creates it on first use. The list is pinned by its
    /// top-right corner, 16 px left and 14 px down from the page's top-right corner, and is 160 px
    /// wide. A vertical layout stacks the rows right-aligned with 2 px gaps, and a size fitter
    /// grows the height to fit them.
    /// </summary>
    static RectTransform GetList(RectTransform page)
    {
        var existing = page.Find(ListName) as RectTransform;
        if (existing) return existing;
        var listObject = new GameObject(ListName, typeof(RectTransform))
        {
            layer = page.gameObject.layer
        };
        var list = (RectTransform)listObject.transform;
        list.SetParent(page, false);
        list.anchorMin = list.anchorMax = Vector2.one;
        list.pivot = Vector2.one;
        list.anchoredPosition = new Vector2(-16f, -14f);
        list.sizeDelta = new Vector2(160f, 0f);
        var layout = listObject.AddComponent<VerticalLayoutGroup>();
        layout.childAlignment = TextAnchor.UpperRight;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;
        layout.spacing = 2f;
        listObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        return list;
    }

    static TextMeshProUGUI CreateRow(RectTransform host, TextMeshProUGUI style)
    {
        var obj = new GameObject(rowName, typeof(RectTransform))
        {
            layer = host.gameObject.layer
        };
        obj.transform.SetParent(host, false);
        var layout = obj.AddComponent<LayoutElement>();
        // The row height is 1.3 times the build label's font size and the text is 0.85 times it; a
        // 20 pt label gives a 26 px row with 17 pt text.
        layout.preferredHeight = style.fontSize * 1.3f;
        var text = obj.AddComponent<TextMeshProUGUI>();
        text.font = style.font;
        text.fontSharedMaterial = style.fontSharedMaterial;
        text.fontSize = style.fontSize * 0.85f;
        text.fontStyle = style.fontStyle;
        text.alignment = TextAlignmentOptions.MidlineRight;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        // Without wrapping, a long name is cut off with an ellipsis inside the list's width.
        text.overflowMode = TextOverflowModes.Ellipsis;
        // Rich text is off, so tags in the display name are shown as plain text.
        text.richText = false;
        text.raycastTarget = false;
        return text;
    }
}
