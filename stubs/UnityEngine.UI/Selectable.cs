// Stand-in for the Unity engine's UI (UnityEngine.UI): the controls, holding their values and calling their
// listeners when the host's pointer events or the code change them; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A control the pointer can use, unless it or a CanvasGroup above it is not interactable.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private bool isInteractable = true;

        public Graphic targetGraphic { get; set; }

        public bool interactable
        {
            get { return this.isInteractable; }
            set { this.isInteractable = value; }
        }

        /// <summary>The target graphic as an Image.</summary>
        public Image image
        {
            get { return this.targetGraphic as Image; }
            set { this.targetGraphic = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (this.targetGraphic == null)
            {
                this.targetGraphic = this.GetComponent<Graphic>();
            }
        }

        /// <summary>Interactable and no enabled CanvasGroup above says otherwise (up to one that ignores its parents).</summary>
        public virtual bool IsInteractable()
        {
            if (!this.isInteractable)
            {
                return false;
            }
            for (Transform t = this.transform; t != null; t = t.parent)
            {
                bool ignoreParents = false;
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled)
                    {
                        continue;
                    }
                    if (!group.interactable)
                    {
                        return false;
                    }
                    ignoreParents |= group.ignoreParentGroups;
                }
                if (ignoreParents)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Empty here. In Unity, pointer down, up, enter and exit update the selectable's state and
        /// its transition, and pointer down also selects it in the EventSystem.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return this.clicked; }
            set { this.clicked = value; }
        }

        /// <summary>Invokes onClick when the button is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !this.IsActive() || !this.IsInteractable())
            {
                return;
            }
            this.onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;

        private ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a new value tells the group and invokes onValueChanged.</summary>
        public bool isOn
        {
            get { return this.on; }
            set { this.Set(value, true); }
        }

        public ToggleGroup group
        {
            get { return this.toggleGroup; }
            set
            {
                if (this.toggleGroup != null)
                {
                    this.toggleGroup.UnregisterToggle(this);
                }
                this.toggleGroup = value;
                if (value != null && this.IsActive())
                {
                    value.RegisterToggle(this);
                    if (this.on)
                    {
                        value.NotifyToggleOn(this);
                    }
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (this.toggleGroup != null)
            {
                this.toggleGroup.RegisterToggle(this);
            }
        }

        protected override void OnDisable()
        {
            if (this.toggleGroup != null)
            {
                this.toggleGroup.UnregisterToggle(this);
            }
            base.OnDisable();
        }

        /// <summary>Sets the value without invoking onValueChanged.</summary>
        public void SetIsOnWithoutNotify(bool value)
        {
            this.Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (this.on == value)
            {
                return;
            }
            this.on = value;
            // Unity also requires the group itself to be active and enabled before it enforces the
            // group's rule; this stub checks only the toggle.
            if (this.toggleGroup != null && this.IsActive())
            {
                if (this.on || (!this.toggleGroup.AnyTogglesOn() && !this.toggleGroup.allowSwitchOff))
                {
                    this.on = true;
                    this.toggleGroup.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
            {
                this.onValueChanged.Invoke(this.on);
            }
        }

        /// <summary>Flips isOn when the toggle is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !this.IsActive() || !this.IsInteractable())
            {
                return;
            }
            this.isOn = !this.isOn;
        }
    }

    /// <summary>At most one of its toggles is on; with allowSwitchOff off, one stays on.</summary>
    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!this.toggles.Contains(toggle))
            {
                this.toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            this.toggles.Remove(toggle);
        }

        /// <summary>Switches off every other toggle of the group.</summary>
        public void NotifyToggleOn(Toggle toggle)
        {
            this.NotifyToggleOn(toggle, true);
        }

        /// <summary>
        /// Unity throws an ArgumentException when the toggle is not part of the group; this stub
        /// goes on and switches the other toggles off anyway.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (Toggle other in this.toggles.ToArray())
            {
                if (other == toggle)
                {
                    continue;
                }
                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        public bool AnyTogglesOn()
        {
            return this.toggles.Exists(t => t.isOn);
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return this.toggles.FindAll(t => t.isOn);
        }

        public void SetAllTogglesOff()
        {
            bool oldAllowSwitchOff = this.allowSwitchOff;
            this.allowSwitchOff = true;
            foreach (Toggle toggle in this.toggles.ToArray())
            {
                toggle.isOn = false;
            }
            this.allowSwitchOff = oldAllowSwitchOff;
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string content = string.Empty;

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit = new SubmitEvent();

        /// <summary>Setting a new text invokes onValueChanged.</summary>
        public string text
        {
            get { return this.content; }
            set
            {
                string newText = value ?? string.Empty;
                if (newText == this.content)
                {
                    return;
                }
                this.content = newText;
                this.onValueChanged.Invoke(newText);
            }
        }

        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            // Focus is taken at once here, whereas Unity's InputField only activates at its next
            // update.
            this.isFocused = this.IsActive() && this.IsInteractable();
        }

        public void DeactivateInputField()
        {
            if (this.isFocused)
            {
                this.isFocused = false;
                this.onEndEdit.Invoke(this.content);
            }
        }

        /// <summary>Typing into the field: focuses it, sets the text and ends the edit. False when it cannot take input.</summary>
        public bool Type(string newText)
        {
            // Unity's InputField has no Type method.
            this.ActivateInputField();
            if (!this.isFocused)
            {
                return false;
            }
            this.text = newText;
            this.DeactivateInputField();
            return true;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unity ignores clicks other than the left button here; this stub activates the field
            // on any button.
            this.ActivateInputField();
        }
    }

    /// <summary>
    /// Moves its content with the pointer's drag; when not dragged, the content is put back inside
    /// the view (Elastic, at the next LateUpdate) or kept inside it at once (Clamped).
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        private Vector2 contentStart;

        private Vector2 pointerStart;

        private bool dragging;

        public RectTransform content { get; set; }

        public bool horizontal { get; set; }

        public bool vertical { get; set; }

        public MovementType movementType { get; set; }

        public ScrollRect()
        {
            this.horizontal = true;
            this.vertical = true;
            this.movementType = MovementType.Elastic;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !this.IsActive() || this.content == null)
            {
                return;
            }
            this.dragging = true;
            this.contentStart = this.content.anchoredPosition;
            this.pointerStart = eventData.position;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!this.dragging || !this.IsActive() || this.content == null)
            {
                return;
            }
            // The content follows the pointer one to one, even past the edges. In Elastic mode
            // Unity instead resists a drag beyond the content's bounds.
            Vector2 moved = eventData.position - this.pointerStart;
            Vector2 position = this.contentStart;
            if (this.horizontal)
            {
                position.x += moved.x;
            }
            if (this.vertical)
            {
                position.y += moved.y;
            }
            this.content.anchoredPosition = position;
            if (this.movementType == MovementType.Clamped)
            {
                this.KeepInView();
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            this.dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (!this.dragging && this.content != null && this.movementType != MovementType.Unrestricted)
            {
                // The content is put back in a single step. Unity eases an Elastic content back
                // over time and keeps an inertial velocity after a drag, and this stub has
                // neither.
                this.KeepInView();
            }
        }

        /// <summary>Moves the content so that it covers the view on each scrolling axis (or fills as much of it as it can).</summary>
        private void KeepInView()
        {
            RectTransform view = this.transform as RectTransform;
            if (view == null)
            {
                return;
            }
            Rect viewRect = WorldRect(view);
            Rect contentRect = WorldRect(this.content);
            Vector3 scale = this.content.parent != null ? this.content.parent.lossyScale : Vector3.one;
            Vector2 position = this.content.anchoredPosition;
            if (this.horizontal && scale.x != 0f)
            {
                position.x += Offset(contentRect.xMin, contentRect.xMax, viewRect.xMin, viewRect.xMax, this.content.pivot.x) / scale.x;
            }
            if (this.vertical && scale.y != 0f)
            {
                position.y += Offset(contentRect.yMin, contentRect.yMax, viewRect.yMin, viewRect.yMax, this.content.pivot.y) / scale.y;
            }
            if (position != this.content.anchoredPosition)
            {
                this.content.anchoredPosition = position;
            }
        }

        /// <summary>How far the content must move on one axis: a content smaller than the view counts as the view's size around its pivot.</summary>
        private static float Offset(float contentMin, float contentMax, float viewMin, float viewMax, float pivot)
        {
            float missing = (viewMax - viewMin) - (contentMax - contentMin);
            if (missing > 0f)
            {
                contentMin -= missing * pivot;
                contentMax += missing * (1f - pivot);
            }
            if (contentMin > viewMin)
            {
                return viewMin - contentMin;
            }
            if (contentMax < viewMax)
            {
                return viewMax - contentMax;
            }
            return 0f;
        }

        private static Rect WorldRect(RectTransform rectTransform)
        {
            Vector3 origin = rectTransform.position;
            Vector3 scale = rectTransform.lossyScale;
            Rect local = rectTransform.rect;
            return new Rect(origin.x + local.x * scale.x, origin.y + local.y * scale.y, local.width * scale.x, local.height * scale.y);
        }
    }

    public class LayoutElement : UIBehaviour
    {
        private float minimumHeight = -1f;

        /// <summary>The least height the layout gives the element; -1 for none.</summary>
        public float minHeight
        {
            get { return this.minimumHeight; }
            set { this.minimumHeight = value; }
        }
    }
}
