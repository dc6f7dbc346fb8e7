/*
 * After the menu manager opens a page, a Harmony postfix adds a feedback button to the lobby page
 * only; clicking it opens the chat-server invite in the browser. The button borrows the font of
 * the lobby's start button. When the main page's Discord button has an image, it also gets a copy
 * of that icon. The holder stays inactive while every component is added and is switched on last.
 * Any exception destroys the whole holder, so no half-built button is left. A glow component owns
 * a copied font material and frees it along with the holder.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MiteVik.Lobby;

// Inserts a Discord feedback button into the lobby page.
[HarmonyPatch(typeof(MenuManager), nameof(MenuManager.PageOpen))]
internal static class LobbyDiscordFeedback
{
    const string InviteUrl = "https://discord.gg/exampleinvite";
    const string HolderName = "telvoza Discord Feedback";
    const string Label = "TELVOZA DISCORD";
    static readonly Color32 Blurple = new(88, 101, 242, 255);
    static readonly Color32 LightBlurple = new(224, 227, 255, 255);

    /// <summary>
    /// Priority.Last makes this postfix run after the postfixes of other patches on PageOpen.
    /// </summary>
    [HarmonyPriority(Priority.Last)]
    static void Postfix(MenuPageIndex menuPageIndex, MenuPage __result)
    {
        // A null page or any page other than the lobby is ignored, and finding a child with the
        // holder name stops repeated openings from adding a second button.
        if (menuPageIndex != MenuPageIndex.Lobby || !__result ||
            __result.transform.Find(HolderName))
            return;
        // The invite is used only if it parses as an absolute https address; otherwise no button
        // is added.
        if (!System.Uri.TryCreate(InviteUrl, System.UriKind.Absolute, out var invite) ||
            invite.Scheme != System.Uri.UriSchemeHttps)
            return;

        var lobby = __result.GetComponent<MenuPageLobby>();
        // If the lobby has no start button text to copy the font from, the method returns before
        // anything is created.
        var startLabel = lobby && lobby.startButton
            ? lobby.startButton.GetComponentInChildren<TextMeshProUGUI>(true)
            : null;
        if (!startLabel) return;

        var holder = new GameObject(HolderName, typeof(RectTransform));
        holder.SetActive(false); // components are added before any hover can fire
        holder.layer = __result.gameObject.layer;
        var holderRect = (RectTransform)holder.transform;
        holderRect.SetParent(__result.transform, false);
        // Both anchors sit at the page's right edge at mid height, so the offset and the 114 by 23
        // size are measured from that point.
        holderRect.anchorMin = holderRect.anchorMax = new Vector2(1f, 0.5f);
        holderRect.anchoredPosition = new Vector2(-188.24f, -152f);
        holderRect.sizeDelta = new Vector2(114f, 23f);

        try
        {
            holder.AddComponent<MenuSelectableElement>();
            // The holder is also the selection rect passed to MenuButton below, so these idle and
            // moving colours follow the holder box.
            var selection = holder.AddComponent<MenuSelectionBoxColor>();
            selection.colorIdle = new Color32(45, 37, 115, 191);
            selection.colorMoving = Blurple;

            var row = CreateChild(holderRect, "Discord feedback button");
            var image = row.gameObject.AddComponent<Image>();
            image.raycastTarget = false;
            var button = row.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            button.transition = Selectable.Transition.None;
            // Navigation None keeps keyboard or controller navigation from moving onto this
            // button.
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            // The listener captures the parsed Uri, so a click opens its absolute form.
            button.onClick.AddListener(() => Application.OpenURL(invite.AbsoluteUri));

            var labelRect = CreateChild(row, "Label");
            var label = labelRect.gameObject.AddComponent<TextMeshProUGUI>();
            label.font = startLabel.font;
            label.fontSharedMaterial = startLabel.fontSharedMaterial;
            label.fontSize = 15f;
            label.fontStyle = startLabel.fontStyle;
            label.color = Blurple;
            label.alignment = TextAlignmentOptions.Center;
            label.raycastTarget = false;

            // If no icon is found, the label keeps the zero offsets from CreateChild and fills the
            // whole row, centred.
            var icon = FindDiscordIcon();
            if (icon)
            {
                // 20 px logo slot plus 8 px spacing; fixed icon/label parents
                // leave them independent of the longer lobby-member label.
                labelRect.offsetMin = new Vector2(20f, -2f);
                labelRect.offsetMax = new Vector2(0f, -2f);
                var iconRoot = CreateChild(row, "Discord icon");
                iconRoot.anchorMin = iconRoot.anchorMax = new Vector2(0.5f, 0.5f);
                // The icon is centred 28 px left of the row's centre and is 14 by 14 px.
                iconRoot.anchoredPosition = new Vector2(-28f, 0f);
                iconRoot.sizeDelta = new Vector2(14f, 14f);
                var iconImage = iconRoot.gameObject.AddComponent<Image>();
                iconImage.sprite = icon;
                iconImage.preserveAspect = true;
                iconImage.raycastTarget = false;
            }

            // This runs after the label is styled; Apply puts a copied material on the label, so
            // the glow does not change the shared font material it was copied from.
            holder.AddComponent<LobbyDiscordGlow>().Apply(label, Blurple);

            // The custom hover area keeps the selection centre in the Discord
            // button even when a selected player's name makes the lobby's
            // member row longer.
            var menu = row.gameObject.AddComponent<MenuButton>();
            menu.buttonTextString = Label;
            menu.rectTransformSelection = holderRect;
            menu.resizeButton = false;
            menu.customHoverArea = true;
            menu.customColors = true;
            menu.colorNormal = Blurple;
            menu.colorHover = LightBlurple;
            menu.colorClick = Color.white;

            // Components added while the object was inactive only get their Awake and OnEnable
            // calls now, when everything is already configured.
            holder.SetActive(true);
        }
        catch (System.Exception ex)
        {
            // Destroying the holder also removes every child created under it so far.
            Object.Destroy(holder);
            Debug.LogError($"telvoza could not add the Discord feedback button: {ex}");
        }
    }

    /// <summary>
    /// Takes the sprite from the Animation/Image child of the main page's Discord button; if any
    /// link in that chain is missing, the result is null.
    /// </summary>
    static Sprite FindDiscordIcon()
    {
        var main = MenuManager.instance.menuPages
            .Find(page => page.menuPageIndex == MenuPageIndex.Main)
            ?.menuPage?.GetComponent<MenuPageMain>();
        return main?.discordButton?.transform.Find("Animation/Image")?.GetComponent<Image>()?.sprite;
    }

    /// <summary>
    /// Creates a child on the parent's layer, stretched to fill the parent with zero offsets;
    /// callers then override the anchors or offsets as they need.
    /// </summary>
    static RectTransform CreateChild(RectTransform parent, string name)
    {
        var obj = new GameObject(name, typeof(RectTransform))
        {
            layer = parent.gameObject.layer
        };
        var rect = (RectTransform)obj.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        return rect;
    }
}

// Copies the label's font material and turns on its glow.
internal sealed class LobbyDiscordGlow : MonoBehaviour
{
    /// <summary>
    /// A per-instance copy owned by this component and destroyed together with it.
    /// </summary>
    Material material;

    internal void Apply(TextMeshProUGUI label, Color glow)
    {
        var source = label.fontSharedMaterial;
        // Fonts whose shader has no _GlowColor property are left unchanged, and no material is
        // created.
        if (!source || !source.HasProperty("_GlowColor")) return;
        material = new Material(source);
        material.EnableKeyword("GLOW_ON");
        material.SetColor("_GlowColor", glow);
        material.SetFloat("_GlowInner", 0.05f);
        material.SetFloat("_GlowOuter", 0.2f);
        label.fontSharedMaterial = material;
        // extraPadding enlarges the text mesh so the outer glow is not clipped at the glyph edges.
        label.extraPadding = true;
    }

    void OnDestroy()
    {
        // Materials created with new are not freed along with the object, so the copy is destroyed
        // here.
        if (material) Destroy(material);
    }
}
