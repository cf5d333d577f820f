// Stand-in for UnityEngine.UI: the event system (selection, raycasts, input modules) and its behaviours.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            // Setting a system that is not registered is silently ignored here. Unity logs an
            // error for an unknown EventSystem.
            set { int i = s_Systems.IndexOf(value); if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); } }
        }

        [SerializeField] private bool m_sendNavigationEvents = true;
        [System.NonSerialized] private GameObject m_CurrentSelected;
        [System.NonSerialized] private bool m_SelectionGuard;
        [System.NonSerialized] private BaseInputModule m_CurrentInputModule;
        [System.NonSerialized] private readonly List<BaseInputModule> m_Modules = new List<BaseInputModule>();

        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        public void UpdateModules()
        {
            m_Modules.Clear();
            foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                if (m.IsActive()) m_Modules.Add(m);
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) { m_SelectionGuard = false; return; }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster r in BaseRaycaster.s_Raycasters.ToArray())
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            // Unlike Unity's comparer, this sort never compares the modules' event camera depths.
            // It also orders raw sortingLayer IDs rather than the layer values Unity gets through
            // SortingLayer.GetLayerValueFromID, so layers can sort differently from Unity.
            raycastResults.Sort((a, b) =>
            {
                if (a.module != b.module && a.module != null && b.module != null)
                {
                    int c = b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                    if (c != 0) return c;
                    c = b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
                    if (c != 0) return c;
                }
                if (a.sortingLayer != b.sortingLayer) return b.sortingLayer.CompareTo(a.sortingLayer);
                if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
                if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
                if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
                return a.index.CompareTo(b.index);
            });
        }


        protected override void OnEnable() { base.OnEnable(); if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null) { m_CurrentInputModule.DeactivateModule(); m_CurrentInputModule = null; }
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            UpdateModules();
            foreach (BaseInputModule m in m_Modules) m.UpdateModule();
            BaseInputModule next = null;
            foreach (BaseInputModule m in m_Modules)
                if (m.IsModuleSupported() && m.ShouldActivateModule()) { next = m; break; }
            if (next == null && m_CurrentInputModule != null && m_Modules.Contains(m_CurrentInputModule)) next = m_CurrentInputModule;
            // The fallback takes the first listed module even when IsModuleSupported is false.
            // Unity falls back only to the first module that reports itself supported.
            if (next == null && m_Modules.Count > 0) next = m_Modules[0];
            if (next != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = next;
                if (next != null) next.ActivateModule();
            }
            // Process runs even on the frame the active module has just changed. Unity's
            // EventSystem skips Process on a frame where it switched modules and starts processing
            // on the next one.
            if (m_CurrentInputModule != null) m_CurrentInputModule.Process();
        }

        public override string ToString() => "Selected: " + (m_CurrentSelected != null ? m_CurrentSelected.name : "none");
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        [System.NonSerialized] private EventSystem m_EventSystem;
        [System.NonSerialized] private AxisEventData m_AxisEventData;
        [System.NonSerialized] private BaseEventData m_BaseEventData;
        [System.NonSerialized] protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        protected EventSystem eventSystem => m_EventSystem != null ? m_EventSystem : (m_EventSystem = GetComponent<EventSystem>());
        public abstract void Process();
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult r in candidates) if (r.gameObject != null) return r;
            return new RaycastResult();
        }

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone = 0.6f)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null) m_AxisEventData = new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null) m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            GameObject old = currentPointerData.pointerEnter;
            if (old == newEnterTarget) return;
            for (Transform t = old != null ? old.transform : null; t != null; t = t.parent)
            {
                if (newEnterTarget != null && newEnterTarget.transform.IsChildOf(t)) break;
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Remove(t.gameObject);
            }
            currentPointerData.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget != null ? newEnterTarget.transform : null; t != null; t = t.parent)
            {
                if (old != null && old.transform.IsChildOf(t)) break;
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        [System.NonSerialized] protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            GameObject handler = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (handler != eventSystem.currentSelectedGameObject) eventSystem.SetSelectedGameObject(null, pointerEvent);
        }
    }

    // Reads the engine's Input (mouse, axes and buttons) and sends pointer, move, submit and cancel events.
    public class StandaloneInputModule : PointerInputModule
    {
        [SerializeField] private string m_HorizontalAxis = "Horizontal";
        [SerializeField] private string m_VerticalAxis = "Vertical";
        [SerializeField] private string m_SubmitButton = "Submit";
        [SerializeField] private string m_CancelButton = "Cancel";
        [SerializeField] private float m_InputActionsPerSecond = 10;
        [SerializeField] private float m_RepeatDelay = 0.5f;
        private float m_NextMoveTime;
        private int m_ConsecutiveMoves;
        private Vector2 m_LastMove, m_LastMousePosition;

        public override void Process()
        {
            EventSystem es = eventSystem;
            if (es == null) return;
            GameObject sel = es.currentSelectedGameObject;
            bool used = false;
            if (sel != null) { BaseEventData d = GetBaseEventData(); ExecuteEvents.Execute(sel, d, ExecuteEvents.updateSelectedHandler); used = d.used; }
            if (es.sendNavigationEvents && !used)
            {
                if (!SendMove()) SendSubmitCancel();
            }
            // Only the mouse is read. Unity's StandaloneInputModule processes touches first and
            // uses the mouse only when no touch was handled.
            if (Input.mousePresent) ProcessMouse();
        }

        private bool SendSubmitCancel()
        {
            GameObject sel = eventSystem.currentSelectedGameObject;
            if (sel == null) return false;
            BaseEventData data = GetBaseEventData();
            if (Input.GetButtonDown(m_SubmitButton)) ExecuteEvents.Execute(sel, data, ExecuteEvents.submitHandler);
            if (Input.GetButtonDown(m_CancelButton)) ExecuteEvents.Execute(sel, data, ExecuteEvents.cancelHandler);
            return data.used;
        }

        private bool SendMove()
        {
            float now = Time.unscaledTime;
            Vector2 move = new Vector2(Input.GetAxisRaw(m_HorizontalAxis), Input.GetAxisRaw(m_VerticalAxis));
            if (Mathf.Approximately(move.x, 0f) && Mathf.Approximately(move.y, 0f)) { m_ConsecutiveMoves = 0; return false; }
            bool similar = Vector2.Dot(move, m_LastMove) > 0;
            if (similar && now < m_NextMoveTime) return false;
            if (!similar) m_ConsecutiveMoves = 0;
            AxisEventData axis = GetAxisEventData(move.x, move.y, 0.6f);
            if (axis.moveDir != MoveDirection.None)
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axis, ExecuteEvents.moveHandler);
                m_NextMoveTime = now + (m_ConsecutiveMoves == 0 ? m_RepeatDelay : 1f / m_InputActionsPerSecond);
                m_ConsecutiveMoves++;
                m_LastMove = move;
            }
            return axis.used;
        }

        private void ProcessMouse()
        {
            GetPointerData(kMouseLeftId, out PointerEventData pd, true);
            pd.Reset();
            Vector2 pos = Input.mousePosition;
            // m_LastMousePosition starts at zero, so on the first frame delta equals the whole
            // mouse position, for example (400, 300). Unity measures delta from the pointer data's
            // own stored position, and that delta is zero when the data is created.
            pd.delta = pos - m_LastMousePosition;
            m_LastMousePosition = pos;
            pd.position = pos;
            pd.scrollDelta = Input.mouseScrollDelta;
            pd.button = PointerEventData.InputButton.Left;
            eventSystem.RaycastAll(pd, m_RaycastResultCache);
            pd.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            GameObject over = pd.pointerCurrentRaycast.gameObject;
            HandlePointerExitAndEnter(pd, over);
            // Only button 0 is handled, through one pointer record with id kMouseLeftId. Unity's
            // module also tracks the right and middle buttons, each with its own pointer data.
            if (Input.GetMouseButtonDown(0))
            {
                pd.eligibleForClick = true;
                pd.pressPosition = pos;
                pd.pointerPressRaycast = pd.pointerCurrentRaycast;
                DeselectIfSelectionChanged(over, pd);
                GameObject press = ExecuteEvents.ExecuteHierarchy(over, pd, ExecuteEvents.pointerDownHandler);
                if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                pd.clickCount = press == pd.lastPress && Time.unscaledTime - pd.clickTime < 0.3f ? pd.clickCount + 1 : 1;
                pd.clickTime = Time.unscaledTime;
                pd.pointerPress = press;
                pd.rawPointerPress = over;
                pd.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                if (pd.pointerDrag != null) ExecuteEvents.Execute(pd.pointerDrag, pd, ExecuteEvents.initializePotentialDrag);
            }
            // Any nonzero movement while the left button is held starts a drag. Unity waits until
            // the pointer has moved past the event system's pixel drag threshold from the press
            // position, when useDragThreshold is set.
            if (pd.pointerDrag != null && Input.GetMouseButton(0) && pd.IsPointerMoving())
            {
                if (!pd.dragging) { ExecuteEvents.Execute(pd.pointerDrag, pd, ExecuteEvents.beginDragHandler); pd.dragging = true; }
                ExecuteEvents.Execute(pd.pointerDrag, pd, ExecuteEvents.dragHandler);
            }
            if (Input.GetMouseButtonUp(0))
            {
                ExecuteEvents.Execute(pd.pointerPress, pd, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (pd.pointerPress != null && pd.pointerPress == clickHandler && pd.eligibleForClick)
                    ExecuteEvents.Execute(pd.pointerPress, pd, ExecuteEvents.pointerClickHandler);
                if (pd.dragging) { ExecuteEvents.ExecuteHierarchy(over, pd, ExecuteEvents.dropHandler); ExecuteEvents.Execute(pd.pointerDrag, pd, ExecuteEvents.endDragHandler); }
                pd.eligibleForClick = false;
                pd.pointerPress = null;
                pd.rawPointerPress = null;
                pd.dragging = false;
                pd.pointerDrag = null;
            }
            if (pd.IsScrolling()) ExecuteEvents.ExecuteHierarchy(over, pd, ExecuteEvents.scrollHandler);
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        protected override void OnEnable() { base.OnEnable(); if (!s_Raycasters.Contains(this)) s_Raycasters.Add(this); }
        protected override void OnDisable() { s_Raycasters.Remove(this); base.OnDisable(); }
        public override string ToString() => "Name: " + gameObject.name + "\neventCamera: " + eventCamera;
    }

    // Physics is not simulated: a physics raycaster finds nothing.
    public class PhysicsRaycaster : BaseRaycaster
    {
        public override Camera eventCamera { get { Camera c = GetComponent<Camera>(); return c != null ? c : Camera.main; } }
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IDropHandler,
        IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler, IScrollHandler,
        IMoveHandler, IUpdateSelectedHandler, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler,
        ISubmitHandler, ICancelHandler
    {
        [System.Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [System.Serializable] public class Entry { public EventTriggerType eventID = EventTriggerType.PointerClick; public TriggerEvent callback = new TriggerEvent(); }

        [SerializeField] private List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ??= new List<Entry>(); set => m_Delegates = value; }

        private void Fire(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Fire(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Fire(EventTriggerType.PointerExit, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Fire(EventTriggerType.Drag, eventData);
        public virtual void OnDrop(PointerEventData eventData) => Fire(EventTriggerType.Drop, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Fire(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Fire(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Fire(EventTriggerType.PointerClick, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Fire(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Fire(EventTriggerType.Deselect, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Fire(EventTriggerType.Scroll, eventData);
        public virtual void OnMove(AxisEventData eventData) => Fire(EventTriggerType.Move, eventData);
        public virtual void OnUpdateSelected(BaseEventData eventData) => Fire(EventTriggerType.UpdateSelected, eventData);
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => Fire(EventTriggerType.InitializePotentialDrag, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Fire(EventTriggerType.BeginDrag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Fire(EventTriggerType.EndDrag, eventData);
        public virtual void OnSubmit(BaseEventData eventData) => Fire(EventTriggerType.Submit, eventData);
        public virtual void OnCancel(BaseEventData eventData) => Fire(EventTriggerType.Cancel, eventData);
    }
}
