// Stand-in for Unity's UI library (UnityEngine.UI and UnityEngine.EventSystems): components that keep the state
// the plug-in sets, buttons that really raise their events and input fields focused through the EventSystem.
// There is no layout or rendering engine.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private void Awake() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
        public Camera pressEventCamera => null;
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public string text { get; set; } = "";
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; }
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>A click counts only on an active, interactable button.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unity also requires a left-button click and treats the button as not interactable
            // when an enclosing CanvasGroup has interactable set to false. This stub checks
            // neither.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        private string value = "";

        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        /// <summary>
        /// In Unity an input field counts as focused only once it has been activated for typing,
        /// which happens a frame after selection. Here selection alone is enough.
        /// </summary>
        public bool isFocused => isActiveAndEnabled && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        public string text
        {
            get => value;
            set
            {
                if (this.value == (value ?? "")) return;
                SetTextWithoutNotify(value);
                onValueChanged.Invoke(this.value);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            value = input ?? "";
            if (textComponent != null) textComponent.text = value;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        private float Travel => Mathf.Max(0, content.rect.height - viewport.rect.height);

        /// <summary>1 is the top, 0 the bottom of the content's travel.</summary>
        public float verticalNormalizedPosition
        {
            get => Travel <= 0 ? 1 : 1 - content.anchoredPosition.y / Travel;
            // Unity does not clamp the value, so content can be placed past its travel. Here it is
            // clamped to 0..1.
            set => content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1 - Mathf.Clamp01(value)) * Travel);
        }

        // Nothing keeps moving on its own here, so there is no motion to stop.
        public void StopMovement() { }

        public bool IsActive() => isActiveAndEnabled;

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            // The result is clamped to the travel for every movementType and the vertical flag is
            // not checked. Unity clamps at once only for Clamped movement and lets Elastic content
            // overshoot and spring back.
            float y = content.anchoredPosition.y - data.scrollDelta.y * scrollSensitivity;
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Clamp(y, 0, Travel));
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
    }

    public class Mask : MonoBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public float spacing { get; set; }
        public bool childControlHeight { get; set; }
        public bool childControlWidth { get; set; }
        public bool childForceExpandHeight { get; set; }
        public bool childForceExpandWidth { get; set; }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit { get; set; }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight { get; set; } = -1;
    }

    public class GraphicRaycaster : MonoBehaviour { }
}
