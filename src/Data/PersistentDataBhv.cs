using Assets.Code.Utils;
using System;
using System.Collections.Generic;

namespace Assets.Code.Data
{
    /// <summary>
    /// This is a cross-scene singleton where we can put "extracted" components so that they persist.
    /// </summary>
    public class PersistentDataBhv : Singleton<PersistentDataBhv>
    {
        /// <summary>
        /// One entry per runtime type; adding another object of the same type replaces the first.
        /// </summary>
        private Dictionary<Type, Object> m_DataMap = new Dictionary<Type, Object>();

        /// <summary>
        /// Adds a global data object to persist between loads.
        /// </summary>
        /// <param name="data">Data.</param>
        public static void AddData(Object data)
        {
            var type = data.GetType();
            // Keyed by the concrete type, so GetData must ask for that exact type, not a base
            // type.
            Instance.m_DataMap[type] = data;
        }


        /// <summary>
        /// Pull a globally persistent piece of data from another level.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetData<T>() where T : class
        {
            var type = typeof(T);

            if (Instance.m_DataMap.ContainsKey(type))
            {
                return Instance.m_DataMap[type] as T;
            }

            // Returns null when nothing of that type has been stored.
            return default(T);
        }
    }
}
