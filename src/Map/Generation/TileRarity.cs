/*
 * A serializable limit on how many times a tile may appear, made of a scope and a quantity. The
 * default constructor and NO_LIMIT both produce the GAME scope with Int32.MaxValue as the
 * quantity.
 */
using System;
using Assets.Code.Run;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    [Serializable]
    public class TileRarity
    {
        /// <summary>
        /// These constants hold the exact names of the two serialized fields, so renaming a field
        /// means updating its constant.
        /// </summary>
        public const string VAR_SCOPE = "m_scope";

        public const string VAR_QTY = "m_qty";

        [SerializeField]
        private Scope m_scope;

        [SerializeField]
        private int m_qty;


        /// <summary>
        /// Returns a new instance on each read, so callers can never change a shared default.
        /// </summary>
        public static TileRarity NO_LIMIT
        {
            get
            {
                return new TileRarity();
            }
        }

        /// <summary>
        /// Int32.MaxValue serves as the unlimited quantity here.
        /// </summary>
        public TileRarity() : this(Scope.GAME, Int32.MaxValue)
        {

        }

        public TileRarity(Scope scope, int qty)
        {
            this.m_scope = scope;
            this.m_qty = qty;
        }

        public Scope GetScope()
        {
            return this.m_scope;
        }

        public int GetQty()
        {
            return this.m_qty;
        }
    }
}
