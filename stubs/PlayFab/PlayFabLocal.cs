// Stand-in for PlayFab: where the local stand-in keeps its files (under the persistent data path), and the
// queue of callbacks it delivers on a later frame from a hidden object's Update.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PlayFab
{
    internal static class PlayFabLocal
    {
        static readonly Queue<Action> s_Pending = new Queue<Action>();
        static Pump s_Pump;

        public static string File(string name)
        {
            string dir = Path.Combine(Application.persistentDataPath, "PlayFabLocal");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        public static void Later(Action action)
        {
            lock (s_Pending) s_Pending.Enqueue(action);
            if (s_Pump == null)
            {
                var go = new GameObject("PlayFabHttp");
                go.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Pump = go.AddComponent<Pump>();
            }
        }

        internal sealed class Pump : MonoBehaviour
        {
            int m_Frame = -1;

            void Update()
            {
                // Only what was queued before this frame runs now; what it queues waits for the next frame.
                if (m_Frame == Time.frameCount) return;
                m_Frame = Time.frameCount;
                int count;
                lock (s_Pending) count = s_Pending.Count;
                for (int i = 0; i < count; i++)
                {
                    Action next;
                    lock (s_Pending) next = s_Pending.Dequeue();
                    try { next(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
