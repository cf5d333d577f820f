/*
 * Fills a run-log panel with pooled UI rows, one per log entry. Initialize builds a default pool
 * plus one pool per valid prefab setting, keyed by log entry class name. PopulateEntries then
 * recycles the rows shown before and spawns a row for each entry. Each row comes from the pool
 * matching the entry's runtime type, falling back to the default pool. Initialize must run before
 * PopulateEntries, since the lookup map does not exist until then.
 */
using System.Collections.Generic;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Run.RunLogEntry;
using Assets.Code.UI.Tooltips;
using UnityEngine;

namespace Assets.Code.UI.RunLog
{
  public class UiRunLogBhv : MonoBehaviour
  {
    [System.Serializable]
    public class LogTypePrefabSetting
    {
      [SerializeField]
      string m_LogClassName;
      public string LogClassName => m_LogClassName;
      [SerializeField]
      GameObject m_LogPrefab;
      public GameObject LogPrefab => m_LogPrefab;

      /// <summary>
      /// Initialize skips settings with an empty class name or no prefab rather than failing.
      /// </summary>
      public bool IsValid() => !string.IsNullOrEmpty(m_LogClassName) && null != m_LogPrefab;
    }
    List<PoolTagBhv> m_SpawnedLogEntryTags = new List<PoolTagBhv>();

    Dictionary<string, GameObjectPool> m_LogClassNameToPoolMap;
    GameObjectPool m_DefaultLogEntryPool;
    [SerializeField]
    GameObject m_DefaultLogEntryPrefab;
    [SerializeField]
    LogTypePrefabSetting[] m_LogTypePrefabSettings = new LogTypePrefabSetting[0];
    [SerializeField, Tooltip("Where to spawn the log entries")]
    Transform m_LogSpawnTarget;

    void SpawnLogItem(RunLogEntryBase logEntry)
    {
      // Only the short type name is used, without its namespace, so it must equal a LogClassName
      // exactly.
      string logEntryClassName = logEntry.GetType().Name;
      GameObjectPool controllingPool = m_DefaultLogEntryPool;

      if (m_LogClassNameToPoolMap.ContainsKey(logEntryClassName))
      {
        controllingPool = m_LogClassNameToPoolMap[logEntryClassName];
      }
      var spawnedLogItem = controllingPool.Spawn<Code.Data.DataContextBhv>(m_LogSpawnTarget);
      var tooltipBhv = spawnedLogItem.GetComponent<TooltipUiBhv>();
      if (null != tooltipBhv)
      {
        logEntry.PopulateTooltipBhv(tooltipBhv);
      }
      logEntry.PopulateDataContext(spawnedLogItem);
      logEntry.Populate(spawnedLogItem.gameObject);
      // Tracked so the next ClearLogItems can recycle this row.
      m_SpawnedLogEntryTags.Add(spawnedLogItem.GetComponent<PoolTagBhv>());
    }

    void ClearLogItems()
    {
      foreach (var spawnedLog in m_SpawnedLogEntryTags)
      {
        spawnedLog.Recycle();
        // Every tracked row is recycled and told so through LogEntryBhv. The list is then emptied
        // so no row is recycled twice.
        spawnedLog.GetComponent<LogEntryBhv>().OnRecycle();
      }
      m_SpawnedLogEntryTags.Clear();
    }

    public void Initialize()
    {
      if (IsInitialized)
      {
        return;
      }
      // Instantiate the pools of the log type prefabs
      m_LogClassNameToPoolMap = new Dictionary<string, GameObjectPool>(m_LogTypePrefabSettings.Length);
      // Every pool is handed this child of the panel as its parent transform. It is created with
      // identity local position, rotation and scale.
      Transform poolHolder = new GameObject("Pool Storage").transform;
      poolHolder.SetParent(transform);
      poolHolder.localPosition = Vector3.zero;
      poolHolder.localRotation = Quaternion.identity;
      poolHolder.localScale = Vector3.one;

      m_DefaultLogEntryPool = new GameObjectPool(m_DefaultLogEntryPrefab, poolHolder.transform, 10, ObjectPool<GameObject>.MaxCapacityBehaviour.Expand);
      m_DefaultLogEntryPrefab.gameObject.SetActive(false);

      foreach (LogTypePrefabSetting logPrefabSetting in m_LogTypePrefabSettings)
      {
        if (!logPrefabSetting.IsValid())
        {
          continue;
        }
        var createdPool = new GameObjectPool(logPrefabSetting.LogPrefab, poolHolder.transform, 10, ObjectPool<GameObject>.MaxCapacityBehaviour.Expand);

        // Two settings with the same class name make Dictionary.Add throw, which stops the loop
        // partway.
        m_LogClassNameToPoolMap.Add(logPrefabSetting.LogClassName, createdPool);
        logPrefabSetting.LogPrefab.SetActive(false);
      }
    }

    /// <summary>
    /// This will only fill the log with the desired entries.
    /// </summary>
    /// <param name="entries"></param>
    public void PopulateEntries(IEnumerable<RunLogEntryBase> entries)
    {
      ClearLogItems();
      foreach (var entry in entries)
      {
        SpawnLogItem(entry);
      }
    }


    /// <summary>
    /// The map is only assigned in Initialize, so a second Initialize call returns at once.
    /// </summary>
    bool IsInitialized => null != m_LogClassNameToPoolMap;

  }
}
