/*
 * Provides the static UGUI builders and the shared colours used by the record panels. All text
 * uses the Jotunn Averia Sans Libre font. Three components extend the built elements. A ScrollRect
 * subclass hands any wheel motion a nested list cannot absorb to its parent list. A drag handle
 * moves a target RectTransform inside its parent. A resize handle turns vertical drag travel into
 * a requested scale. Both handles only report through their callbacks and leave saving and final
 * clamping to whoever assigns them.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jotunn.Managers;

namespace RunestoneRecords;

internal static class AchievementUi
{
    internal static readonly Color Ink = new Color(.96f, .91f, .78f, 1);
    internal static readonly Color Muted = new Color(.75f, .71f, .64f, 1);
    internal static readonly Color Gold = new Color(.93f, .69f, .27f, 1);
    internal static readonly Color Done = new Color(.51f, .78f, .46f, 1);
    internal static readonly Color Dark = new Color(.13f, .105f, .087f, .95f);
    internal static readonly Color Row = new Color(.2f, .15f, .11f, .94f);

    /// <summary>
    /// Parents with worldPositionStays false, so the anchors and offsets set next are interpreted
    /// relative to the new parent.
    /// </summary>
    internal static RectTransform Rect(Transform parent, string name, Vector2 min, Vector2 max,
        Vector2 offsetMin, Vector2 offsetMax)
    {
        GameObject obj = new GameObject(name, typeof(RectTransform));
        RectTransform rect = obj.GetComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = min; rect.anchorMax = max;
        rect.offsetMin = offsetMin; rect.offsetMax = offsetMax;
        return rect;
    }

    /// <summary>
    /// Stretches to the parent's full rect, inset by the given offsets; zero insets fill it
    /// exactly.
    /// </summary>
    internal static RectTransform Fill(Transform parent, string name, Vector2 insetMin, Vector2 insetMax) =>
        Rect(parent, name, Vector2.zero, Vector2.one, insetMin, insetMax);

    /// <summary>
    /// Raycasting is off by default so decorative boxes do not swallow clicks meant for controls
    /// beneath them.
    /// </summary>
    internal static RectTransform Box(Transform parent, string name, Color color, Vector2 min, Vector2 max,
        Vector2 offsetMin, Vector2 offsetMax, bool raycast = false)
    {
        RectTransform rect = Rect(parent, name, min, max, offsetMin, offsetMax);
        Image image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = raycast;
        return rect;
    }

    /// <summary>
    /// The object stays inactive while the text component is added and configured, then is
    /// activated once font, size, colour and text are set. Text never blocks raycasts.
    /// </summary>
    internal static TextMeshProUGUI Text(Transform parent, string name, string value, int size, Color color,
        TextAlignmentOptions alignment = TextAlignmentOptions.MidlineLeft)
    {
        RectTransform rect = Fill(parent, name, Vector2.zero, Vector2.zero);
        rect.gameObject.SetActive(false);
        TextMeshProUGUI text = rect.gameObject.AddComponent<TextMeshProUGUI>();
        text.font = GUIManager.Instance.TMP_AveriaSansLibre;
        text.fontSize = size; text.color = color; text.alignment = alignment;
        text.text = value; text.textWrappingMode = TextWrappingModes.Normal;
        text.raycastTarget = false;
        rect.gameObject.SetActive(true);
        return text;
    }

    /// <summary>
    /// The colour block tints the Row-coloured Image; the highlight uses channels above 1 to
    /// brighten it on hover.
    /// </summary>
    internal static Button Button(Transform parent, string name, string caption, int fontSize = 18)
    {
        RectTransform rect = Box(parent, name, Row, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, true);
        Button button = rect.gameObject.AddComponent<Button>();
        ColorBlock colors = button.colors;
        colors.normalColor = Color.white;
        colors.highlightedColor = new Color(1.12f, 1.07f, .88f, 1);
        colors.pressedColor = new Color(.72f, .65f, .5f, 1);
        colors.selectedColor = colors.highlightedColor;
        button.colors = colors;
        Text(rect, "Label", caption, fontSize, Ink, TextAlignmentOptions.Center);
        return button;
    }

    /// <summary>
    /// Updates the first TextMeshProUGUI under the button, which for buttons built above is its
    /// Label.
    /// </summary>
    internal static void Caption(Button button, string value, Color color)
    {
        TextMeshProUGUI text = button.GetComponentInChildren<TextMeshProUGUI>();
        if (text != null)
        {
            text.text = value; text.color = color;
        }
    }

    /// <summary>
    /// The fill starts at zero width, anchored to the track's left edge with a one-unit vertical
    /// inset; SetBar widens it by moving anchorMax.x.
    /// </summary>
    internal static Image Bar(Transform parent, string name, Color color)
    {
        RectTransform track = Box(parent, name, new Color(.065f, .055f, .047f, .98f), Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        RectTransform fill = Box(track, "Fill", color, Vector2.zero, new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, -1));
        return fill.GetComponent<Image>();
    }

    /// <summary>
    /// Clamped to 0–1, so a fraction of 0.4 anchors the fill's right edge at 40% of the track, and
    /// values above 1 stop at full width.
    /// </summary>
    internal static void SetBar(Image fill, float fraction)
    {
        if (fill == null)
        {
            return;
        }
        RectTransform rect = fill.rectTransform;
        rect.anchorMax = new Vector2(Mathf.Clamp01(fraction), 1);
    }

    /// <summary>
    /// The viewport leaves 16 units on the right for the 12-wide scrollbar. Content is top-anchored
    /// and grows downward through the layout group and size fitter, and movement is clamped to that
    /// content.
    /// </summary>
    internal static ScrollRect Scroll(Transform parent, string name, float wheelSensitivity = 260,
        ScrollRect parentScroll = null)
    {
        RectTransform rect = Fill(parent, name, Vector2.zero, Vector2.zero);
        RectTransform viewport = Box(rect, "Viewport", new Color(0, 0, 0, .015f), Vector2.zero, Vector2.one,
            Vector2.zero, new Vector2(-16, 0), true);
        viewport.gameObject.AddComponent<Mask>().showMaskGraphic = false;
        RectTransform content = Rect(viewport, "Content", new Vector2(0, 1), Vector2.one, Vector2.zero, Vector2.zero);
        content.pivot = new Vector2(.5f, 1);
        VerticalLayoutGroup layout = content.gameObject.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset(0, 7, 2, 8); layout.spacing = 6;
        layout.childControlHeight = true; layout.childControlWidth = true;
        layout.childForceExpandHeight = false; layout.childForceExpandWidth = true;
        ContentSizeFitter fitter = content.gameObject.AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        ScrollRect scroll;
        if (parentScroll == null)
        {
            scroll = rect.gameObject.AddComponent<ScrollRect>();
        }
        else
        {
            // The nested wrapper runs on the child first and sends only an
            // unconsumed remainder to its parent; normal scrollbar dragging is untouched.
            AchievementNestedScrollRect nested = rect.gameObject.AddComponent<AchievementNestedScrollRect>();
            nested.ParentScroll = parentScroll;
            scroll = nested;
        }
        scroll.viewport = viewport; scroll.content = content;
        scroll.horizontal = false; scroll.vertical = true;
        scroll.scrollSensitivity = wheelSensitivity;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        RectTransform barTrack = Box(rect, "Scrollbar", new Color(.07f, .055f, .045f, .98f), new Vector2(1, 0), Vector2.one, new Vector2(-12, 0), Vector2.zero, true);
        RectTransform handle = Box(barTrack, "Handle", Gold, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, true);
        Scrollbar bar = barTrack.gameObject.AddComponent<Scrollbar>();
        bar.handleRect = handle; bar.targetGraphic = handle.GetComponent<Image>();
        bar.direction = Scrollbar.Direction.BottomToTop;
        scroll.verticalScrollbar = bar;
        scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        return scroll;
    }

    /// <summary>
    /// Adds a child whose preferred height the parent VerticalLayoutGroup uses for that row.
    /// </summary>
    internal static LayoutElement Layout(Transform parent, string name, float height)
    {
        LayoutElement element = Rect(parent, name, new Vector2(0, 1), Vector2.one, Vector2.zero, Vector2.zero).gameObject.AddComponent<LayoutElement>();
        element.preferredHeight = height;
        return element;
    }
}

/// <summary>
/// Used only through Scroll when a parent ScrollRect is given.
/// </summary>
internal sealed class AchievementNestedScrollRect : ScrollRect
{
    internal ScrollRect ParentScroll;

    public override void OnScroll(PointerEventData eventData)
    {
        // Without a parent, content or positive sensitivity, it behaves as a plain ScrollRect.
        if (ParentScroll == null || !IsActive() || content == null ||
            scrollSensitivity <= 0)
        {
            base.OnScroll(eventData);
            return;
        }
        Vector2 requested = eventData.scrollDelta;
        // The larger axis times sensitivity approximates the distance requested. For example, a
        // delta of (0, -1) at 260 requests 260.
        float requestedMagnitude = Mathf.Max(Mathf.Abs(requested.x),
            Mathf.Abs(requested.y)) * scrollSensitivity;
        if (requestedMagnitude <= .01f)
        {
            base.OnScroll(eventData);
            return;
        }
        float before = content.anchoredPosition.y;
        // Give the child only motion it can absorb, then pass the
        // unabsorbed remainder through an amended copy of the same event.
        base.OnScroll(eventData);
        float childMoved = Mathf.Abs(content.anchoredPosition.y - before);
        // For example, a child that moves 100 of 260 leaves 160, so the parent receives the delta
        // scaled by about 0.615.
        float remaining = Mathf.Max(0, requestedMagnitude - childMoved);
        // Leftovers of half a unit or less count as fully absorbed and are not forwarded.
        if (remaining <= .5f)
        {
            return;
        }
        eventData.scrollDelta = requested * Mathf.Clamp01(
            remaining / requestedMagnitude);
        try
        {
            ParentScroll.OnScroll(eventData);
        }
        finally
        {
            // Restoring the original delta even if the parent throws keeps the shared event data
            // unchanged for any later handler.
            eventData.scrollDelta = requested;
        }
    }
}

internal sealed class AchievementDragHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    internal RectTransform Target;
    internal Action<Vector2> Moved;
    internal Action Finished;
    private Vector2 startPointer;
    private Vector2 startPosition;
    private bool dragging;

    public void OnBeginDrag(PointerEventData eventData)
    {
        RectTransform space = Target == null ? null : Target.parent as RectTransform;
        // The pointer is converted into the parent's local space. If that fails, dragging stays
        // false and every OnDrag is ignored until the next drag begins.
        dragging = space != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(
            space, eventData.position, eventData.pressEventCamera, out startPointer);
        if (!dragging)
        {
            return;
        }
        startPosition = Target.anchoredPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging || Target == null)
        {
            return;
        }
        RectTransform space = Target.parent as RectTransform;
        if (space == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(
            space, eventData.position, eventData.pressEventCamera, out Vector2 pointer))
        {
            return;
        }
        // The move is relative to where the drag began, so the grab point stays under the pointer.
        Vector2 next = startPosition + pointer - startPointer;
        if (space != null)
        {
            float maxX = Mathf.Max(0, (space.rect.width - Target.rect.width) / 2);
            float maxY = Mathf.Max(0, (space.rect.height - Target.rect.height) / 2);
            // A top-right anchored target is held to [-(parent width − scaled width), 0]; other
            // anchors use ± half the unscaled size difference. For example, a 1920-wide parent and
            // a 320-wide target at scale 1 allow x in [-1600, 0].
            if (Target.anchorMin.x > .9f)
            {
                next.x = Mathf.Clamp(next.x, -space.rect.width + Target.rect.width * Target.localScale.x, 0);
            }
            else
            {
                next.x = Mathf.Clamp(next.x, -maxX, maxX);
            }
            if (Target.anchorMin.y > .9f)
            {
                next.y = Mathf.Clamp(next.y, -space.rect.height + Target.rect.height * Target.localScale.y, 0);
            }
            else
            {
                next.y = Mathf.Clamp(next.y, -maxY, maxY);
            }
        }
        Target.anchoredPosition = next;
        // Listeners receive the clamped position, which matches the one just applied.
        Moved?.Invoke(next);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }
        dragging = false;
        Finished?.Invoke();
    }
}

internal sealed class AchievementTrackerResizeHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    internal RectTransform Target;
    internal Action<float> Changed;
    internal Action Finished;
    private Vector2 startPointer;
    private float startScale;
    private float startHeight;
    private bool dragging;

    public void OnBeginDrag(PointerEventData eventData)
    {
        RectTransform space = Target == null ? null : Target.parent as RectTransform;
        dragging = space != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(
            space, eventData.position, eventData.pressEventCamera, out startPointer);
        if (!dragging)
        {
            return;
        }
        startScale = Target.localScale.y;
        // Stores the on-screen height at the drag start, the base for the ratio in OnDrag.
        startHeight = Target.rect.height * startScale;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging || Target == null)
        {
            return;
        }
        RectTransform space = Target.parent as RectTransform;
        if (space == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(
            space, eventData.position, eventData.pressEventCamera, out Vector2 pointer))
        {
            return;
        }
        // The panel keeps its top-right corner and the grip sits on its lower edge, so the scaled
        // height follows the downward travel from the drag start. For example, a 200-tall panel
        // at scale 1 dragged 50 down requests 1.25.
        float travel = startPointer.y - pointer.y;
        // The requested value is not clamped here; the Changed listener decides the applied scale.
        // Max(1) avoids dividing by a zero height.
        Changed?.Invoke(startScale * (startHeight + travel) / Mathf.Max(1, startHeight));
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }
        dragging = false;
        // Finished fires only for a drag that actually began, so a failed start never persists
        // anything.
        Finished?.Invoke();
    }
}
