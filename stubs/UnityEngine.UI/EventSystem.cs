// Stand-in for the Unity engine's UI event system (UnityEngine.EventSystems): pointer events that the
// host dispatches the way an input module would, and a raycast to the topmost active UI object under a point.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    /// <summary>Base of the UI components: the engine's messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return this.isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub, unlike Unity, which keeps it so the
        /// event data can reach the current input module and selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }

        public bool used { get; private set; }

        public void Use()
        {
            this.used = true;
        }

        public virtual void Reset()
        {
            this.used = false;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            this.eligibleForClick = false;
            this.pointerId = -1;
            this.position = Vector2.zero;
            this.delta = Vector2.zero;
            this.pressPosition = Vector2.zero;
            this.scrollDelta = Vector2.zero;
            this.clickCount = 0;
            this.button = InputButton.Left;
        }

        /// <summary>
        /// Hovered objects are kept in a static list of EventSystem here, not in a hovered list on
        /// the event data as in Unity, and there is no clickTime or useDragThreshold.
        /// </summary>
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }

    /// <summary>
    /// Unity's RaycastResult also carries the raycaster module, distance, sorting layer and world
    /// position; only these fields exist in this stub.
    /// </summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
        public int index;
        public int depth;
        public int sortingOrder;
        public Vector2 screenPosition;
    }

    /// <summary>
    /// The scene's event system. The host dispatches pointer events through the static helpers
    /// (PointerDown/Drag/PointerUp/Click), which do what Unity's input module does with a touch:
    /// enter, down, (begin drag, drag, end drag), up, click, exit; nothing is dispatched while the
    /// current event system is missing or disabled.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static EventSystem currentSystem;
        private static PointerEventData pointer;
        private static readonly List<GameObject> hovered = new List<GameObject>();

        public static EventSystem current
        {
            get { return currentSystem != null ? currentSystem : null; }
            set { currentSystem = value; }
        }

        /// <summary>
        /// One static field stands in for Unity's list of enabled event systems. A second enabled
        /// system never becomes current. Disabling the current one leaves it current, since only
        /// OnDestroy clears it, so Dispatching refuses events. Unity drops a system from its list
        /// on OnDisable.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (currentSystem == null)
            {
                currentSystem = this;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ReferenceEquals(currentSystem, this))
            {
                currentSystem = null;
            }
        }

        /// <summary>Fills raycastResults with the active UI objects under eventData.position, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<GameObject> drawn = new List<GameObject>();
            foreach (Transform root in SceneRegistry.Roots.ToArray())
            {
                CollectDrawn(root, drawn);
            }
            List<RaycastResult> hits = new List<RaycastResult>();
            for (int i = 0; i < drawn.Count; i++)
            {
                GameObject candidate = drawn[i];
                RectTransform rect = candidate.transform as RectTransform;
                if (rect == null || !rect.ContainsScreenPoint(eventData.position) || !ReceivesRaycasts(candidate))
                {
                    continue;
                }
                RaycastResult hit = new RaycastResult();
                hit.gameObject = candidate;
                hit.depth = i;
                hit.sortingOrder = SortingOrderOf(candidate.transform);
                hit.screenPosition = eventData.position;
                hits.Add(hit);
            }
            // depth is the position in a walk of all scene roots, parents before children. Within
            // one sorting order, a later sibling or child wins. Unity's GraphicRaycaster uses the
            // graphic's canvas depth and also weighs sorting layer and distance.
            hits.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));
            for (int i = 0; i < hits.Count; i++)
            {
                RaycastResult hit = hits[i];
                hit.index = i;
                raycastResults.Add(hit);
            }
        }

        #region Host-facing dispatch

        /// <summary>The topmost UI object under a screen point, or null.</summary>
        public static GameObject RaycastTop(Vector2 screenPosition)
        {
            if (current == null)
            {
                return null;
            }
            PointerEventData eventData = new PointerEventData(current);
            eventData.position = screenPosition;
            List<RaycastResult> results = new List<RaycastResult>();
            current.RaycastAll(eventData, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        /// <summary>A tap on the topmost object under a screen point. False when nothing took the click.</summary>
        public static bool Click(Vector2 screenPosition)
        {
            return PointerDown(screenPosition) && PointerUp();
        }

        /// <summary>
        /// A tap on target (as if it were the object hit): enter, down, up, click, exit.
        /// False when the event system is off, target cannot receive the tap or no click handler took it.
        /// </summary>
        public static bool Click(GameObject target)
        {
            return PointerDown(target) && PointerUp();
        }

        /// <summary>Presses the pointer on the topmost object under a screen point.</summary>
        public static bool PointerDown(Vector2 screenPosition)
        {
            GameObject target = RaycastTop(screenPosition);
            return target != null && Press(target, screenPosition);
        }

        /// <summary>Presses the pointer on target: pointer enter up its hierarchy, then pointer down.</summary>
        public static bool PointerDown(GameObject target)
        {
            if (target == null || !target.activeInHierarchy || !ReceivesRaycasts(target))
            {
                return false;
            }
            return Press(target, Vector2.zero);
        }

        /// <summary>Moves the pressed pointer by delta: begins the drag on the first move, then drags.</summary>
        public static bool Drag(Vector2 delta)
        {
            if (pointer == null || !Dispatching())
            {
                return false;
            }
            pointer.delta = delta;
            pointer.position += delta;
            if (pointer.pointerDrag == null)
            {
                return false;
            }
            // The drag begins on the first move of any size, unlike Unity's input module, which
            // waits for the drag threshold and sends initialize-potential-drag on press.
            if (!pointer.dragging)
            {
                Execute<IBeginDragHandler>(pointer.pointerDrag, h => h.OnBeginDrag(pointer));
                pointer.dragging = true;
                if (pointer.pointerPress != pointer.pointerDrag)
                {
                    Execute<IPointerUpHandler>(pointer.pointerPress, h => h.OnPointerUp(pointer));
                    pointer.eligibleForClick = false;
                    pointer.pointerPress = null;
                    pointer.rawPointerPress = null;
                }
            }
            Execute<IDragHandler>(pointer.pointerDrag, h => h.OnDrag(pointer));
            return true;
        }

        /// <summary>Releases the pointer: up, click when it was not dragged off, end drag, exit. True when a click was taken.</summary>
        public static bool PointerUp()
        {
            PointerEventData eventData = pointer;
            pointer = null;
            if (eventData == null)
            {
                return false;
            }
            bool clicked = false;
            if (Dispatching())
            {
                Execute<IPointerUpHandler>(eventData.pointerPress, h => h.OnPointerUp(eventData));
                // pointerEnter is still the pressed target because Drag moves no hover, so sliding
                // off the object keeps the click. Unity compares with the object under the pointer
                // at release.
                GameObject clickHandler = FindHandler<IPointerClickHandler>(eventData.pointerEnter);
                if (eventData.pointerPress != null && eventData.pointerPress == clickHandler && eventData.eligibleForClick)
                {
                    clicked = Execute<IPointerClickHandler>(eventData.pointerPress, h => h.OnPointerClick(eventData));
                }
                // No drop is sent; Unity's input module executes IDropHandler up the hierarchy of
                // the object under the pointer before end drag.
                if (eventData.pointerDrag != null && eventData.dragging)
                {
                    Execute<IEndDragHandler>(eventData.pointerDrag, h => h.OnEndDrag(eventData));
                }
            }
            eventData.eligibleForClick = false;
            eventData.pointerPress = null;
            eventData.rawPointerPress = null;
            eventData.dragging = false;
            eventData.pointerDrag = null;
            Hover(eventData, null);
            return clicked;
        }

        private static bool Press(GameObject target, Vector2 position)
        {
            if (!Dispatching())
            {
                return false;
            }
            if (pointer != null)
            {
                PointerUp();
            }
            PointerEventData eventData = new PointerEventData(current);
            eventData.pointerId = 0;
            eventData.position = position;
            eventData.pressPosition = position;
            RaycastResult hit = new RaycastResult();
            hit.gameObject = target;
            hit.screenPosition = position;
            eventData.pointerCurrentRaycast = hit;
            pointer = eventData;
            Hover(eventData, target);
            eventData.eligibleForClick = true;
            // Every press counts as a single click; Unity raises clickCount when the same object
            // is pressed again within 0.3 seconds.
            eventData.clickCount = 1;
            GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(eventData));
            if (pressed == null)
            {
                pressed = FindHandler<IPointerClickHandler>(target);
            }
            eventData.pointerPress = pressed;
            eventData.rawPointerPress = target;
            eventData.pointerDrag = FindHandler<IDragHandler>(target);
            return true;
        }

        private static bool Dispatching()
        {
            return current != null && current.isActiveAndEnabled;
        }

        /// <summary>Pointer exit to the hovered objects that are not above target, pointer enter to target and its parents not yet hovered.</summary>
        private static void Hover(PointerEventData eventData, GameObject target)
        {
            List<GameObject> now = new List<GameObject>();
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                now.Add(t.gameObject);
            }
            foreach (GameObject left in hovered.ToArray())
            {
                if (!now.Contains(left))
                {
                    hovered.Remove(left);
                    if (left != null)
                    {
                        Execute<IPointerExitHandler>(left, h => h.OnPointerExit(eventData));
                    }
                }
            }
            eventData.pointerEnter = target;
            for (int i = now.Count - 1; i >= 0; i--)
            {
                if (!hovered.Contains(now[i]))
                {
                    hovered.Add(now[i]);
                    Execute<IPointerEnterHandler>(now[i], h => h.OnPointerEnter(eventData));
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>Calls the handler on every active and enabled component of target that implements T.</summary>
        private static bool Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            bool handled = false;
            foreach (Component component in target.GetComponents<Component>())
            {
                T handler = component as T;
                if (handler == null || !Receives(component))
                {
                    continue;
                }
                call(handler);
                handled = true;
            }
            return handled;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, call))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static GameObject FindHandler<T>(GameObject target) where T : class, IEventSystemHandler
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (Component component in t.gameObject.GetComponents<Component>())
                {
                    if (component is T && Receives(component))
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        private static bool Receives(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            return behaviour == null || behaviour.isActiveAndEnabled;
        }

        /// <summary>Active objects with a raycast target Graphic or a Selectable, in drawing order (parents before children).</summary>
        private static void CollectDrawn(Transform transform, List<GameObject> drawn)
        {
            GameObject gameObject = transform.gameObject;
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            Canvas canvas = gameObject.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled)
            {
                return;
            }
            Graphic graphic = gameObject.GetComponent<Graphic>();
            Selectable selectable = gameObject.GetComponent<Selectable>();
            // An enabled Selectable is hit even without a raycast-target Graphic, unlike Unity,
            // whose GraphicRaycaster hits only Graphics with raycastTarget set.
            if ((graphic != null && graphic.enabled && graphic.raycastTarget) || (selectable != null && selectable.enabled))
            {
                drawn.Add(gameObject);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                CollectDrawn(transform.GetChild(i), drawn);
            }
        }

        /// <summary>False when a disabled Canvas hides the object or a CanvasGroup above it lets raycasts through.</summary>
        private static bool ReceivesRaycasts(GameObject target)
        {
            bool groupsApply = true;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled)
                {
                    return false;
                }
                if (!groupsApply)
                {
                    continue;
                }
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled)
                    {
                        continue;
                    }
                    if (!group.blocksRaycasts)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        groupsApply = false;
                    }
                }
                if (canvas != null && canvas.overrideSorting)
                {
                    groupsApply = false;
                }
            }
            return true;
        }

        /// <summary>The sorting order of the canvas that draws the object: the nearest root or override-sorting Canvas above it.</summary>
        private static int SortingOrderOf(Transform transform)
        {
            Canvas found = null;
            for (Transform t = transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas == null)
                {
                    continue;
                }
                found = canvas;
                if (canvas.overrideSorting)
                {
                    break;
                }
            }
            return found != null ? found.sortingOrder : 0;
        }

        #endregion
    }
}
