/*
 * Stand-in for Unity UI (UnityEngine.UI): the graphics, button and layout components the plug-in
 * configures. Nothing is drawn or laid out; a button's click runs its listeners.
 */
using System;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public bool raycastTarget { get; set; } = true;
}

public sealed class Image : Graphic
{
    public Sprite sprite { get; set; }
    public bool preserveAspect { get; set; }
}

public class Selectable : MonoBehaviour
{
    /// <summary>
    /// Both enums hold only None, so a new Selectable starts with no transition and no navigation,
    /// where Unity's default to a colour tint and automatic navigation.
    /// </summary>
    public enum Transition { None }
    public Graphic targetGraphic { get; set; }
    public Transition transition { get; set; }
    public Navigation navigation { get; set; }
}

public sealed class Button : Selectable
{
    public ClickEvent onClick { get; } = new();

    public sealed class ClickEvent
    {
        private Action listeners;
        public void AddListener(Action listener) => listeners += listener;
        public void Invoke() => listeners?.Invoke();
    }
}

public struct Navigation
{
    public enum Mode { None }
    public Mode mode { get; set; }
}

public sealed class VerticalLayoutGroup : MonoBehaviour
{
    public TextAnchor childAlignment { get; set; }
    public bool childControlWidth { get; set; }
    public bool childControlHeight { get; set; }
    public bool childForceExpandWidth { get; set; }
    public bool childForceExpandHeight { get; set; }
    public float spacing { get; set; }
}

public sealed class ContentSizeFitter : MonoBehaviour
{
    public enum FitMode { PreferredSize }
    public FitMode verticalFit { get; set; }
}

public sealed class LayoutElement : MonoBehaviour
{
    public float preferredHeight { get; set; }
}
