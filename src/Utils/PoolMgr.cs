/*
 * Keeps one list of every pool passed to Register in an auto-initialized singleton. PrintToLog
 * writes that list as a single Debug.Log message: a "Pools:" header, then one line per pool giving
 * its type and instance count. Register does not check for duplicates, so a pool registered twice
 * is listed twice.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Knows every pool, so their sizes can be printed while debugging.
    /// </summary>
    [AutoInitialize]
    public class PoolMgr : Singleton<PoolMgr>
    {
        private readonly List<IPool> m_Pools = new List<IPool>();

        public void Register(IPool pool)
        {
            m_Pools.Add(pool);
        }

        public void PrintToLog()
        {
            StringBuilder log = new StringBuilder("Pools:");
            foreach (IPool pool in m_Pools)
            {
                log.AppendLine().Append(pool.GetType()).Append(": ").Append(pool.GetInstanceCount());
            }
            Debug.Log(log.ToString());
        }
    }
}
