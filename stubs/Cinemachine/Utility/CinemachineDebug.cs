// Stand-in for Cinemachine: pooled string builders for debug text.
using System.Collections.Generic;
using System.Text;

namespace Cinemachine.Utility
{
    public static class CinemachineDebug
    {
        static readonly Stack<StringBuilder> s_Pool = new Stack<StringBuilder>();
        public static StringBuilder SBFromPool() { lock (s_Pool) return s_Pool.Count > 0 ? s_Pool.Pop().Clear() : new StringBuilder(); }
        public static void ReturnToPool(StringBuilder sb) { if (sb != null) lock (s_Pool) s_Pool.Push(sb); }
    }
}
