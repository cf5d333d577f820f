/*
 * Keeps UI screens on one child canvas per Layer value, stacked in enum order, with a shared blur
 * canvas placed just below the blur layer. Initialize must run first: it creates the layer objects
 * and records their child indices, and every push, pop and query finds a layer's transform through
 * those indices. PushScreen turns a prefab into a live instance (reused, taken from the preload
 * pool, or newly made) or uses a scene object as is, then parents it under its layer. A layer's
 * canvas is switched on when its first screen arrives and off when its last one leaves, and the
 * blur canvas follows layers at or above the blur layer. A separate list keeps the bottom-to-top
 * order of prefab screens and non-screen panels for hotkey closing and selection.
 */
using Assets.Code.Game;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using RedExternal;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI.Screens
{
  [RequireComponent(typeof(Canvas))]
  public class ScreenStackBhv : SingletonMonoBehaviour<ScreenStackBhv>, IGameModeExitComplete
  {
    #region Vars

    [Header("Screen Stack - Layers")]
    [SerializeField]
    [Tooltip("Prefab used for each screen stack layer.")]
    private GameObject m_LayerPrefab;

    /// <summary>
    /// When the blur layer has an override, the blur canvas is sorted one below that value so it
    /// draws under the blur layer.
    /// </summary>
    [SerializeField]
    [Tooltip("Overrides for a layer's sort order instead of using the screen stack's sort order.")]
    private LayerOrderOverride[] m_LayerOrderOverrides;

    [Header("Screen Stack - Blur Canvas")]
    [SerializeField]
    [Tooltip("Canvas used for blocking input and blurring the screen.")]
    private Canvas m_BlurCanvas;

    [SerializeField]
    [Tooltip("The layer the blur canvas appears under (to block everything below).")]
    private Layer m_BlurCanvasLayer;

    [SerializeField]
    [Tooltip("The pool to put preloaded UI screens into when loading or not in use")]
    private Transform m_UIPoolParent;

    private Canvas m_BaseCanvas;
    /// <summary>
    /// Looked up once and cached; the RequireComponent attribute keeps the Canvas present.
    /// </summary>
    private Canvas BaseCanvas
    {
      get
      {
        if (m_BaseCanvas == null)
        {
          m_BaseCanvas = GetComponent<Canvas>();
        }
        return m_BaseCanvas;
      }
    }

    /// <summary>
    /// Prefab asset to its live instance, so each prefab has at most one instance on the stack at a
    /// time.
    /// </summary>
    private Dictionary<GameObject, GameObject> m_ActivePrefabInstances = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Prefab asset to an inactive pooled instance made by PreloadUI; entries stay here while the
    /// instance is pushed, which lets PopScreen return it to the pool.
    /// </summary>
    private Dictionary<GameObject, GameObject> m_PreloadedUIInstances = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Layer to its child index under this transform, filled once after all layer objects are
    /// placed.
    /// </summary>
    private Dictionary<Layer, int> m_LayerSiblingIndices = new Dictionary<Layer, int>();
    /// <summary>
    /// Written only when a layer gains its first screen or loses its last, so layers never used
    /// have no entry.
    /// </summary>
    private Dictionary<Layer, bool> m_layerActive = new Dictionary<Layer, bool>();
    private Layer[] m_CachedLayerEnums = EnumUtils.GetValues<Layer>();
    /// <summary>
    /// Bottom-to-top order, with the last item topmost; pushed prefab screens and any panels added
    /// through AddScreenToOrder share it.
    /// </summary>
    private List<ScreenOrderItem> m_ActiveScreenOrder = new List<ScreenOrderItem>();
    /// <summary>
    /// The base canvas stays disabled while any requester remains in this set.
    /// </summary>
    private HashSet<UnityEngine.Object> m_DisableCanvasRequesters = new HashSet<UnityEngine.Object>();

    #endregion

    #region System Startup
    [SystemStart(null)]
    [RunInMainThread]
    protected override void Initialize()
    {
      string makeLayerName(Layer layerToName)
      {
        return string.Format("Layer - {0}", layerToName);
      }

      base.Initialize();

      foreach (Layer layer in m_CachedLayerEnums)
      {
        GameObject layerObj = Instantiate(m_LayerPrefab, transform);
        // Enum values run in ascending order, so layers at or above the blur layer end up after
        // the blur canvas. Lower layers are inserted at the blur canvas's index, which pushes it
        // up one each time: with the blur canvas at index 2, Undetermined takes 2 and the blur
        // canvas moves to 3, then Inn takes 3, and so on.
        int siblingIndex = layer == m_BlurCanvasLayer || IsLayerAboveOther(layer, m_BlurCanvasLayer)
          ? transform.childCount
          : m_BlurCanvas.transform.GetSiblingIndex();
        layerObj.transform.SetSiblingIndex(siblingIndex);
        layerObj.name = makeLayerName(layer);

        Canvas layerCanvas = layerObj.GetComponent<Canvas>();
        // Array.Find returns null when no override names this layer, and such layers keep the
        // parent canvas's sorting.
        LayerOrderOverride orderOverride = Array.Find(m_LayerOrderOverrides, def => def.m_layer == layer);
        if (orderOverride != null)
        {
          layerCanvas.overrideSorting = true;
          layerCanvas.sortingOrder = orderOverride.m_sortOrderOverride;
          if (layer == m_BlurCanvasLayer)
          {
            m_BlurCanvas.overrideSorting = true;
            m_BlurCanvas.sortingOrder = orderOverride.m_sortOrderOverride - 1;
          }
        }
        else
        {
          layerCanvas.overrideSorting = false;
        }
        // Every layer starts hidden and is shown by OnLayerScreenAdded when its first screen
        // arrives.
        layerCanvas.enabled = false;
      }

      // Indices are read in a second pass because inserting a lower layer shifts the sibling index
      // of every object already placed after it. Each layer is found by its generated name.
      foreach (Layer layer in m_CachedLayerEnums)
      {
        string layerName = makeLayerName(layer);
        for (int i = 0; i < transform.childCount; i++)
        {
          if (transform.GetChild(i).gameObject.name == layerName)
          {
            m_LayerSiblingIndices.Add(layer, i);
            break;
          }
        }
      }

      m_BlurCanvas.enabled = false;
    }
    #endregion

    #region Layers
    /// <summary>
    /// The enum's integer value is the stacking rank, so Undetermined (0) is lowest and Loading
    /// (10) highest.
    /// </summary>
    private static int LayerToIndex(Layer layer)
    {
      return (int)layer;
    }

    private int GetLayerSiblingIndex(Layer layer)
    {
      // Returns -1 for a layer not recorded yet, and GetLayerTransform turns that into a null
      // result.
      if (!m_LayerSiblingIndices.TryGetValue(layer, out int siblingIndex))
      {
        Debug.LogError(string.Format("No sibling index for layer \"{0}\".", layer), gameObject);
        return -1;
      }
      return siblingIndex;
    }

    private bool IsLayerAboveOther(Layer layer, Layer otherLayer)
    {
      return LayerToIndex(layer) > LayerToIndex(otherLayer);
    }

    private bool IsLayerAboveOrEqualOther(Layer layer, Layer otherLayer)
    {
      return LayerToIndex(layer) >= LayerToIndex(otherLayer);
    }
    #endregion

    #region Preloading
    public void PreloadUI(GameObject screen)
    {
      // The instance waits inactive under the pool parent until PushScreen takes it for this
      // prefab.
      m_PreloadedUIInstances[screen] = Instantiate(screen, m_UIPoolParent);
      m_PreloadedUIInstances[screen].SetActive(false);
    }

    public void UnloadUI()
    {
      // Every instance in the pool dictionary is destroyed, whether or not it is currently pushed.
      foreach (KeyValuePair<GameObject, GameObject> pair in m_PreloadedUIInstances)
      {
        Destroy(pair.Value);
      }
      m_PreloadedUIInstances.Clear();
    }
    #endregion

    #region Push / Pop
    public GameObject PushScreen(GameObject screen, Layer layer, UiScreenPushParams pushParams = null)
    {
      if (layer == Layer.Undetermined)
      {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "Screen \"" + screen.name + "\" layer is undetermined, consider putting it on an actual layer.", gameObject);
      }

      GameObject instance = null;
      // A prefab asset has no valid scene, so only prefabs go through instance lookup; scene
      // objects are parented directly.
      if (!screen.scene.IsValid())
      {
        // A prefab that already has a live instance reuses it without a second order entry and
        // moves it to the end of its current parent's children.
        if (!m_ActivePrefabInstances.TryGetValue(screen, out instance) || instance == null)
        {
          if (!m_PreloadedUIInstances.TryGetValue(screen, out instance) || instance == null)
          {
            instance = Instantiate(screen);
          }
          m_ActivePrefabInstances[screen] = instance;
          // Only newly resolved prefab instances enter the screen order; scene objects pushed
          // directly never do.
          AddScreenToOrder(ScreenOrderType.SCREEN, instance);
        }
        else
        {
          instance.transform.SetAsLastSibling();
        }
      }
      else
      {
        instance = screen;
      }

      RectTransform layerTransform = GetLayerTransform(layer);
      // Passing false keeps the screen's local layout instead of its world position under the new
      // parent.
      instance.transform.SetParent(layerTransform, false);
      instance.SetActive(true);

      UiScreenBhv screenBhv = instance.GetComponent<UiScreenBhv>();
      if (screenBhv != null)
      {
        // OnScreenPushed is deferred until the screen has finished its own start, so push
        // parameters arrive after its setup.
        screenBhv.AddPostStartCallback(() => screenBhv.OnScreenPushed(pushParams));
      }

      // Runs after reparenting, so the layer's child count already includes this screen and the
      // first screen reads as 1.
      OnLayerScreenAdded(layer);
      return instance;
    }

    public T PushScreen<T>(GameObject screen, Layer layer, UiScreenPushParams pushParams = null) where T : UiScreenBhv
    {
      return PushScreen(screen, layer, pushParams).GetComponent<T>();
    }

    public void PopScreen(GameObject screen)
    {
      GameObject instance = screen;
      bool isPrefabInstance = false;
      GameObject prefab = null;

      // Given a prefab asset, the pop acts on its live instance and returns quietly if none is
      // registered.
      if (!screen.scene.IsValid())
      {
        if (m_ActivePrefabInstances.TryGetValue(screen, out GameObject activeInstance))
        {
          isPrefabInstance = true;
          instance = activeInstance;
          m_ActivePrefabInstances.Remove(screen);
          RemoveScreenFromOrder(ScreenOrderType.SCREEN, instance);
        }
        else
        {
          return;
        }
      }
      else
      {
        // Given a scene object, this checks whether it is the live instance of some prefab; a
        // plain scene object must sit directly under a layer or the pop returns.
        foreach (KeyValuePair<GameObject, GameObject> pair in m_ActivePrefabInstances)
        {
          if (ReferenceEquals(pair.Value, screen))
          {
            prefab = pair.Key;
            isPrefabInstance = true;
            break;
          }
        }

        if (prefab != null)
        {
          m_ActivePrefabInstances.Remove(prefab);
          RemoveScreenFromOrder(ScreenOrderType.SCREEN, screen);
        }
        else if (!TryGetScreenLayer(screen, out _))
        {
          return;
        }
      }

      // On failure the layer stays Undetermined, and that value is passed on to
      // OnLayerScreenRemoved.
      if (!TryGetScreenLayer(instance, out Layer layer))
      {
        Debug.LogError("Couldn't get Layer for screen " + instance.name + ".", gameObject);
      }

      // The screen is notified before it is deactivated.
      instance.GetComponent<UiScreenBhv>()?.OnScreenPopped();
      instance.SetActive(false);

      if (isPrefabInstance)
      {
        // The prefab variable is set only in the scene-object branch, so popping by prefab asset
        // always destroys the instance; popping by instance pools it when that prefab was
        // preloaded.
        if (prefab != null && m_PreloadedUIInstances.TryGetValue(prefab, out _))
        {
          instance.transform.SetParent(m_UIPoolParent, false);
        }
        else
        {
          // Destroy completes at the end of the frame, so detaching first makes the layer's child
          // count drop before the count check below.
          instance.transform.SetParent(null);
          Destroy(instance);
        }
      }
      else
      {
        // Scene objects are moved out of the layer into the pool so the layer's count drops now.
        instance.transform.SetParent(m_UIPoolParent, false);
      }

      OnLayerScreenRemoved(layer);
    }

    public void Clear()
    {
      // Skipped before Initialize has recorded any layer indices.
      if (m_CachedLayerEnums != null && m_LayerSiblingIndices.Count > 0)
      {
        // Layers are cleared top-down and children last-to-first, so removing a child never shifts
        // the index of one not yet visited.
        for (int i = m_CachedLayerEnums.Length - 1; i >= 0; i--)
        {
          Layer layer = m_CachedLayerEnums[i];
          Transform layerTransform = GetLayerTransform(layer);
          if (layerTransform == null)
          {
            Debug.Log("NULL LAYER TRANSFORM");
          }
          else
          {
            for (int j = layerTransform.childCount - 1; j >= 0; j--)
            {
              Transform child = layerTransform.GetChild(j);
              UiScreenBhv screenBhv = child.GetComponent<UiScreenBhv>();
              if (screenBhv != null)
              {
                // Screens close through their own path; other children are popped directly.
                screenBhv.ForceCloseScreen();
              }
              else
              {
                PopScreen(child.gameObject);
              }
            }
          }
        }
      }
    }
    #endregion

    #region Screen Order
    public void AddScreenToOrder(ScreenOrderType type, GameObject obj = null)
    {
      m_ActiveScreenOrder.Add(new ScreenOrderItem(type, obj));
    }

    /// <summary>
    /// SCREEN entries match by object; any other type matches by type alone and ignores obj. The
    /// first match, the oldest, is removed, and nothing happens if none matches.
    /// </summary>
    public void RemoveScreenFromOrder(ScreenOrderType type, GameObject obj = null)
    {
      int removeIndex = -1;
      if (type == ScreenOrderType.SCREEN)
      {
        for (int i = 0; i < m_ActiveScreenOrder.Count; i++)
        {
          if (m_ActiveScreenOrder[i].m_screenObj == obj)
          {
            removeIndex = i;
            break;
          }
        }
      }
      else
      {
        for (int i = 0; i < m_ActiveScreenOrder.Count; i++)
        {
          if (m_ActiveScreenOrder[i].m_screenType == type)
          {
            removeIndex = i;
            break;
          }
        }
      }

      if (removeIndex >= 0)
      {
        m_ActiveScreenOrder.RemoveAt(removeIndex);
      }
    }
    #endregion

    #region Canvas
    /// <summary>
    /// Requesters are counted once each: if A and B disable, A enabling leaves the canvas off and B
    /// enabling turns it back on.
    /// </summary>
    public void DisableCanvas(UnityEngine.Object requester)
    {
      m_DisableCanvasRequesters.Add(requester);
      BaseCanvas.enabled = false;
    }

    public void EnableCanvas(UnityEngine.Object requester)
    {
      m_DisableCanvasRequesters.Remove(requester);
      // A requester that was never added still re-enables the canvas if the set is empty.
      BaseCanvas.enabled = m_DisableCanvasRequesters.Count == 0;
    }

    private void OnLayerScreenAdded(Layer layer)
    {
      if (GetLayerScreenCount(layer) == 1)
      {
        GetLayerTransform(layer).GetComponent<Canvas>().enabled = true;
        // Layers at or above the blur layer cover what lies below them with blur.
        if (layer == m_BlurCanvasLayer || IsLayerAboveOther(layer, m_BlurCanvasLayer))
        {
          m_BlurCanvas.enabled = true;
        }
        m_layerActive[layer] = true;
      }
    }

    private void OnLayerScreenRemoved(Layer layer)
    {
      if (GetLayerScreenCount(layer) == 0)
      {
        GetLayerTransform(layer).GetComponent<Canvas>().enabled = false;

        // Blur goes off only if the emptied layer is at or above the blur layer and no such layer
        // still holds a screen. For example, with Modal as blur layer, emptying Pause while Modal
        // has a screen keeps blur on.
        bool disableBlur = layer == m_BlurCanvasLayer || IsLayerAboveOther(layer, m_BlurCanvasLayer);
        foreach (Layer otherLayer in Enum.GetValues(typeof(Layer)))
        {
          if (IsLayerAboveOrEqualOther(otherLayer, m_BlurCanvasLayer) && GetLayerScreenCount(otherLayer) > 0)
          {
            disableBlur = false;
          }
        }

        m_layerActive[layer] = false;
        if (disableBlur)
        {
          m_BlurCanvas.enabled = false;
        }
      }
    }

    /// <summary>
    /// A direct override; the next time a layer gains its first screen or loses its last, the blur
    /// canvas can change again.
    /// </summary>
    public void SetBlurCanvasEnabled(bool enabled)
    {
      if (m_BlurCanvas != null)
      {
        m_BlurCanvas.enabled = enabled;
      }
    }
    #endregion

    #region Queries
    /// <summary>
    /// Returns null when the layer has no recorded index or that index is outside the current
    /// children.
    /// </summary>
    private RectTransform GetLayerTransform(Layer layer)
    {
      int index = GetLayerSiblingIndex(layer);
      if (index < 0 || index >= transform.childCount)
      {
        Debug.LogError(string.Format("Invalid screen layer index {0}.", index), gameObject);
        return null;
      }
      return (RectTransform)transform.GetChild(index);
    }

    public int GetLayerScreenCount(Layer layer)
    {
      return GetLayerTransform(layer).childCount;
    }

    /// <summary>
    /// The index counts from the bottom of the layer, with 0 drawn first.
    /// </summary>
    public T GetLayerScreen<T>(Layer layer, int index) where T : UiScreenBhv
    {
      Transform layerTransform = GetLayerTransform(layer);
      if (index < 0 || index >= layerTransform.childCount)
      {
        Debug.LogError(string.Format("Invalid screen index {0} on layer {1}.", index, layer), gameObject);
        return null;
      }
      return layerTransform.GetChild(index).GetComponent<T>();
    }

    /// <summary>
    /// Returns the lowest screen on the layer that carries a T component, or null.
    /// </summary>
    public T FindLayerScreen<T>(Layer layer) where T : UiScreenBhv
    {
      Transform layerTransform = GetLayerTransform(layer);
      for (int i = 0; i < layerTransform.childCount; i++)
      {
        T screenBhv = layerTransform.GetChild(i).GetComponent<T>();
        if (screenBhv != null)
        {
          return screenBhv;
        }
      }
      return null;
    }

    /// <summary>
    /// Only direct children of a layer count, checked layer by layer from lowest to highest.
    /// </summary>
    private bool TryGetScreenLayer(GameObject screen, out Layer layer)
    {
      foreach (Layer candidate in m_CachedLayerEnums)
      {
        Transform layerTransform = GetLayerTransform(candidate);
        for (int i = 0; i < layerTransform.childCount; i++)
        {
          if (layerTransform.GetChild(i).gameObject == screen)
          {
            layer = candidate;
            return true;
          }
        }
      }
      layer = Layer.Undetermined;
      return false;
    }

    public bool ContainsPrefab(GameObject prefab)
    {
      return m_ActivePrefabInstances.ContainsKey(prefab);
    }

    /// <summary>
    /// Covers only prefab instances; a directly pushed scene object returns false.
    /// </summary>
    public bool ContainsInstance(GameObject screen)
    {
      return m_ActivePrefabInstances.ContainsValue(screen);
    }

    public bool GetLayerActive(Layer layer)
    {
      if (m_layerActive.TryGetValue(layer, out bool active))
      {
        return active;
      }
      return false;
    }

    public GameObject FindInstance(GameObject prefab)
    {
      if (!m_ActivePrefabInstances.TryGetValue(prefab, out GameObject instance))
      {
        return null;
      }
      return instance;
    }

    public bool FindPrefabForInstance(GameObject instance, out GameObject prefab)
    {
      prefab = null;
      foreach (KeyValuePair<GameObject, GameObject> pair in m_ActivePrefabInstances)
      {
        if (pair.Value == instance)
        {
          prefab = pair.Key;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Searches in dictionary enumeration order, not stack order, and covers only prefab instances.
    /// </summary>
    public T PeekScreen<T>() where T : UiScreenBhv
    {
      foreach (KeyValuePair<GameObject, GameObject> pair in m_ActivePrefabInstances)
      {
        T screenBhv = pair.Value.GetComponent<T>();
        if (screenBhv != null)
        {
          return screenBhv;
        }
      }
      return null;
    }

    /// <summary>
    /// The topmost item may be a non-screen panel, whose object can be null.
    /// </summary>
    public ScreenOrderItem GetTopMostScreenInstance()
    {
      if (m_ActiveScreenOrder.Count > 0)
      {
        return ListUtils.Last(m_ActiveScreenOrder);
      }
      return null;
    }

    /// <summary>
    /// Non-screen panels stop the search at once. A screen is skipped unless it allows hotkey
    /// closing and is allowed to close, so a locked top screen passes the choice to the screen
    /// beneath it.
    /// </summary>
    public ScreenOrderItem GetTopMostCloseableWithHotkeyScreen()
    {
      if (m_ActiveScreenOrder.Count > 0)
      {
        for (int i = m_ActiveScreenOrder.Count - 1; i >= 0; i--)
        {
          ScreenOrderItem item = m_ActiveScreenOrder[i];
          if (item.m_screenType == ScreenOrderType.SCREEN)
          {
            UiScreenBhv screenBhv = item.m_screenObj.GetComponent<UiScreenBhv>();
            if (screenBhv != null && screenBhv.CanCloseWithHotkey && screenBhv.IsAllowedToClose)
            {
              return item;
            }
          }
          else
          {
            return item;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Walks from the top down and stops at the first open screen or hero-select panel, which gets
    /// the selection attempt.
    /// </summary>
    public void SelectFirstItemOnTopMostScreen()
    {
      if (m_ActiveScreenOrder.Count > 0)
      {
        for (int i = m_ActiveScreenOrder.Count - 1; i >= 0; i--)
        {
          ScreenOrderItem item = m_ActiveScreenOrder[i];
          if (item.m_screenType == ScreenOrderType.SCREEN)
          {
            UiScreenBhv screenBhv = item.m_screenObj.GetComponent<UiScreenBhv>();
            if (screenBhv != null && screenBhv.ScreenState == UiScreenState.Open)
            {
              screenBhv.AttemptToSetFirstSelectedObject();
              return;
            }
          }
          else if (item.m_screenType == ScreenOrderType.HERO_SELECT_PARTY_LOADOUT || item.m_screenType == ScreenOrderType.HERO_SELECT_PATH_SELECT)
          {
            EventHeroSelectPanelFirstObjectSelection.Trigger(item.m_screenType);
            return;
          }
        }
      }
    }

    /// <summary>
    /// Falls back to the layer's child index, then to 0 for a layer with no recorded index.
    /// </summary>
    public int GetLayerSortingOverride(Layer layer)
    {
      foreach (LayerOrderOverride orderOverride in m_LayerOrderOverrides)
      {
        if (orderOverride.m_layer == layer)
        {
          return orderOverride.m_sortOrderOverride;
        }
      }
      if (m_LayerSiblingIndices.ContainsKey(layer))
      {
        return m_LayerSiblingIndices[layer];
      }
      return 0;
    }
    #endregion

    public void OnGameModeExitComplete(GameModeType exitingGameMode)
    {
      // The stack survives any transition into or out of the cinematic mode and is cleared for all
      // others.
      if (Singleton<GameModeMgr>.Instance.GetNextMode() != GameModeType.CINEMATIC && exitingGameMode != GameModeType.CINEMATIC)
      {
        Clear();
      }
    }

    #region Types
    [Serializable]
    public class LayerOrderOverride
    {
      [SerializeField] public Layer m_layer;
      [SerializeField] public int m_sortOrderOverride;
    }

    public class ScreenOrderItem
    {
      public ScreenOrderType m_screenType;
      public GameObject m_screenObj;

      public ScreenOrderItem(ScreenOrderType type, GameObject screenObj)
      {
        m_screenType = type;
        m_screenObj = screenObj;
      }
    }

    /// <summary>
    /// Numeric order sets both stacking order and the blur comparisons, so reordering values
    /// changes both.
    /// </summary>
    public enum Layer
    {
      Undetermined = 0,
      Inn = 1,
      Altar = 2,
      Story = 3,
      Loot = 4,
      Items = 5,
      Actor = 6,
      Modal = 7,
      Pause = 8,
      PauseModal = 9,
      Loading = 10,
    }

    /// <summary>
    /// SCREEN entries carry an object, while the other types are panels tracked by type alone.
    /// </summary>
    public enum ScreenOrderType
    {
      SCREEN = 0,
      HERO_SELECT_PATH_SELECT = 1,
      HERO_SELECT_PARTY_LOADOUT = 2,
      DRIVING_MINIMAP = 3,
      DRIVING_GOALS = 4,
    }
    #endregion
  }

  public class StageCoachScreenPushParams : UiScreenPushParams
  {
    public readonly bool m_isEditable;
    public readonly PlayerInventoryItemBhv m_itemEquipAttemptBhv;

    public StageCoachScreenPushParams(bool isEditable, PlayerInventoryItemBhv itemEquipAttemptBhv = null)
    {
      // The editor preference forces editing on and overrides the argument.
      if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.STAGE_COACH_ALWAYS_EDITABLE))
      {
        m_isEditable = true;
      }
      else
      {
        m_isEditable = isEditable;
      }
      m_itemEquipAttemptBhv = itemEquipAttemptBhv;
    }
  }
}
