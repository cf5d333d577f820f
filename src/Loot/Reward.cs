/*
 * Immutable reward record pairing a CustomEnum type, an id string and a quantity; the
 * parameterless constructor leaves null, null and 0.
 */
using Assets.Code.Utils;

namespace Assets.Code.Loot
{
    public class Reward<T>
        where T : CustomEnum<T>
    {
        public readonly T m_type;
        public readonly string m_id;
        public readonly int m_qty;

        public Reward() { }

        public Reward(T type, string id, int qty)
        {
            m_type = type;
            m_id = id;
            m_qty = qty;
        }
    }
}
