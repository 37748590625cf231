// Stand-in for the engine's UI packages: UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI,
// UnityEngine.SceneManagement, TextMesh Pro (TMPro) and the UI Extensions package (UnityEngine.UI.Extensions).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) call(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Empty here, unlike Unity's SceneManager, which loads, unloads and reports scenes.
    /// </summary>
    public static class SceneManager { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here; Unity's event data keeps it and reads the
        /// current input module and selected object from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler => (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler => (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler => (h, d) => h.OnEndDrag((PointerEventData)d);

        // Calls the handler on each active, enabled component of the target that implements it.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            T[] handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.enabled).ToArray();
            foreach (T handler in handlers) EngineLoop.Invoke(() => functor(handler, eventData));
            return handlers.Length > 0;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A click calls onClick only while the button is interactable.
        public void OnPointerClick(PointerEventData eventData)
        {
            // No check of which pointer button clicked; Unity's Button ignores clicks that are not
            // the left button.
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public float minValue = 0, maxValue = 1;
        float sliderValue;
        /// <summary>
        /// Setting the value raises no event and does no whole-number rounding here, unlike Unity's
        /// Slider, which calls onValueChanged.
        /// </summary>
        public float value { get => sliderValue; set => sliderValue = Math.Clamp(value, minValue, maxValue); }
    }

    public class ScrollRect : MonoBehaviour { }

    // Finds the images and texts under its object whose rect holds the point, the last drawn first.
    public class GraphicRaycaster : MonoBehaviour
    {
        /// <summary>
        /// Unity's GraphicRaycaster skips graphics whose raycastTarget is off; here every Graphic
        /// under the object is tested.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            foreach (Graphic g in GetComponentsInChildren<Graphic>().Reverse())
            {
                Vector3 local = g.transform.InverseTransformPoint(eventData.position);
                if (((RectTransform)g.transform).rect.Contains(local)) resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        /// <summary>
        /// A plain string here, without the onValueChanged and onEndEdit events of TextMesh Pro's
        /// input field.
        /// </summary>
        public string text = "";
    }
}

namespace UnityEngine.UI.Extensions
{
    // Lays the children of its content out top to bottom, one slot each, and raises OnElementDropped on a drop.
    public class ReorderableList : MonoBehaviour
    {
        [Serializable]
        public struct ReorderableListEventStruct
        {
            public GameObject DroppedObject;
        }

        public class ReorderableListHandler : UnityEvent<ReorderableListEventStruct> { }

        public RectTransform ContentLayout;
        public bool IsDraggable = true;
        public ReorderableListHandler OnElementDropped = new ReorderableListHandler();

        List<Transform> Slots => ContentLayout.children.Where(c => c.gameObject.activeSelf).ToList();
        static float SlotHeight(Transform t) => ((RectTransform)t).sizeDelta.y;

        void LateUpdate() => Layout();

        internal void Layout()
        {
            float y = 0;
            foreach (Transform slot in Slots)
            {
                ReorderableListElement element = slot.GetComponent<ReorderableListElement>();
                if (element == null || !element.isDragging) slot.localPosition = new Vector3(0, y - SlotHeight(slot) / 2);
                y -= SlotHeight(slot);
            }
        }

        internal int SlotAt(Vector3 point)
        {
            List<Transform> slots = Slots;
            float y = ContentLayout.position.y - point.y;
            int index = slots.Count == 0 ? 0 : (int)Math.Floor(y / SlotHeight(slots[0]));
            return Math.Clamp(index, 0, Math.Max(0, slots.Count - 1));
        }
    }

    public class ReorderableListElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        internal bool isDragging;
        Vector3 grabOffset;

        ReorderableList List => transform.parent == null ? null : transform.parent.GetComponentInParent<ReorderableList>();

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (List == null || !List.IsDraggable) return;
            isDragging = true;
            grabOffset = transform.position - (Vector3)eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isDragging) transform.position = (Vector3)eventData.position + grabOffset;
        }

        // The element takes the slot under the pointer and the list raises OnElementDropped.
        public void OnEndDrag(PointerEventData eventData)
        {
            if (!isDragging) return;
            isDragging = false;
            ReorderableList list = List;
            transform.SetSiblingIndex(list.SlotAt(eventData.position));
            list.Layout();
            list.OnElementDropped.Invoke(new ReorderableList.ReorderableListEventStruct { DroppedObject = gameObject });
        }

        // Ends a drag without a drop: the element goes back to its slot.
        public void MaybeCancelDrag()
        {
            if (!isDragging) return;
            isDragging = false;
            List?.Layout();
        }
    }

    public class UILineRenderer : Graphic
    {
        /// <summary>
        /// Only holds the points here; the UI Extensions line renderer draws them as a line.
        /// </summary>
        public Vector2[] Points = new Vector2[0];
    }
}
