/*
 * Defines the tile components used in map generation and the counters that cap how often each tile
 * is placed. Tile carries a runtime id and a serialized rarity. TileBhv adds a serialized shape,
 * main cell, variation type and placement value, which are used for row filtering, ordering and
 * editor gizmos. TileCounter tracks placements per id, with one dictionary per scope. CanPlaceTile
 * checks those counts against a tile's rarity, and snapshots copy the counts so ApplyTo can
 * restore them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.Map.Generation
{
    public class Tile : MonoBehaviour
    {
        /// <summary>
        /// Holds the name of the serialized rarity field, for lookups by name.
        /// </summary>
        public const string VAR_RARIY = "m_rarity";

        [SerializeField] [HideInInspector] TileRarity m_rarity = new TileRarity();

        /// <summary>
        /// This id is not serialized. It is set at runtime through SetId and serves as the counter
        /// key and as the tie-breaker in CompareTo.
        /// </summary>
        string m_id;
        public void SetId(string id)
        {
            m_id = id;
        }
        public string GetId()
        {
            return m_id;
        }

        public TileRarity GetTileRarity()
        {
            return m_rarity;
        }
    }
    
    public class TileBhv<T> : Tile, IComparable<TileBhv<T>>
        where T : SelectionGridShape, new()
    {
        public const string VAR_SHAPE = "m_shape";
        public const string VAR_VARIATION_TYPE = "m_variationType";
        public const string VAR_MAIN_CELL = "m_mainCell";
        public const string VAR_PLACEMENT_VALUE = "m_placementValue";

        /// <summary>
        /// Built lazily by GetShape from the shape and the main cell. SetMainCell clears it, so the
        /// next call rebuilds it.
        /// </summary>
        GridShapeDescription _cachedShape;

        public static readonly Color TILE_BORDER_COLOR        = new Color(1.00f, 1.00f, 0.00f);
        public static readonly Color MAIN_TILE_BORDER_COLOR_0 = new Color(0.00f, 1.00f, 1.00f);
        public static readonly Color MAIN_TILE_BORDER_COLOR_1 = new Color(0.00f, 1.00f, 1.00f);
        public static readonly Color MAIN_TILE_BORDER_COLOR_2 = new Color(0.00f, 1.00f, 1.00f);
        public static readonly Color MAIN_TILE_BORDER_COLOR_3 = new Color(0.00f, 1.00f, 1.00f);

        [SerializeField] private T m_shape = new T();
        [SerializeField] private BiomeVariationType m_variationType = BiomeVariationType.NONE;
        [SerializeField] [HideInInspector] private Vector2Int m_mainCell = new Vector2Int(0, 0);
        [SerializeField] private float m_placementValue = 1;

        public BiomeVariationType VariationType => m_variationType;

        private void Start()
        {
        }

        public GridShapeDescription GetShape()
        {
            if (_cachedShape == null)
            {
                _cachedShape = new GridShapeDescription(m_shape, m_mainCell);
            }
            return _cachedShape;
        }

        public GridShape GetGridShape()
        {
            return m_shape.GetSelection();
        }

        public Vector2Int GetMainCell()
        {
            return m_mainCell;
        }

        public void SetMainCell(Vector2Int mainCell)
        {
            m_mainCell = mainCell;
            _cachedShape = null;
        }

        public int GetNumberOfCells()
        {
            return m_shape.GetSelection().GetNumberOfCells();
        }

        public float GetPlacementValue()
        {
            return m_placementValue;
        }

        /// <summary>
        /// Returns true if any row set with this tile's variation type has a range containing
        /// rowIndex, with both ends inclusive. Each scan stops at the first range starting above
        /// rowIndex, so ranges are expected in ascending order. With [0,2] and [5,7], row 6 is
        /// valid and row 3 is not.
        /// </summary>
        public bool IsInValidRowRange(IReadOnlyList<BiomeRowSet> rowSets, int rowIndex)
        {
            bool valid = false;

            for (int i = 0; i < rowSets.Count; i++)
            {
                BiomeRowSet set = rowSets[i];
                if (set.variationType == m_variationType)
                {
                    List<RangeI> ranges = set.rows;
                    for (int j=0; j < ranges.Count;j++)
                    {
                        RangeI range = ranges[j];

                        if (rowIndex < range.m_min)
                            break;

                        if (rowIndex <= range.m_max)
                        {
                            valid = true;
                            break;
                        }
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Orders by placement value in descending order, then by id in ascending order ignoring
        /// case. Values 2 and 1 put the 2 first, and equal values put "a" before "B".
        /// </summary>
        public int CompareTo(TileBhv<T> b)
        {
            int retVal = b.m_placementValue.CompareTo(m_placementValue);
            if (retVal == 0)
            {
                retVal = string.Compare(GetId(), b.GetId(), StringComparison.InvariantCultureIgnoreCase);
            }
            return retVal;
        }

        protected virtual bool RequiresSingleEntryAndExitPoint()
        {
            return false;
        }

        /// <summary>
        /// Draws every shape cell as a yellow wire square one tile wide. The main cell is then
        /// marked with cyan squares at 100, 97.5, 95 and 92.5 percent and a sphere of radius 0.375
        /// tiles.
        /// </summary>
        public virtual void OnDrawGizmos()
        {
            GridShape shape = m_shape.GetSelection();

            if (shape != null)
            {
                float tileSize = GameConstants.TILE_SIZE;
                IReadOnlyList<Vector2Int> rotPositions = shape.GetTilePositions();
                for (int i = rotPositions.Count, I = 0; I < i; ++I)
                {
                    Vector3 cellWorldPosition = rotPositions[I].ToX0Y() * tileSize + transform.position;

                    Gizmos.color = TILE_BORDER_COLOR;
                    Gizmos.DrawWireCube(cellWorldPosition, new Vector3(1f, 0, 1f) * tileSize);
                }

                Vector3 mainCellWorldPosition = m_mainCell.ToX0Y() * tileSize + transform.position;
                Gizmos.color = MAIN_TILE_BORDER_COLOR_0;
                Gizmos.DrawWireCube(mainCellWorldPosition, new Vector3(1f, 0, 1f) * tileSize);

                Gizmos.color = MAIN_TILE_BORDER_COLOR_1;
                Gizmos.DrawWireCube(mainCellWorldPosition, new Vector3(1f, 0, 1f) * tileSize * .975f);
                Gizmos.color = MAIN_TILE_BORDER_COLOR_2;
                Gizmos.DrawWireCube(mainCellWorldPosition, new Vector3(1f, 0, 1f) * tileSize * .95f);
                Gizmos.color = MAIN_TILE_BORDER_COLOR_3;
                Gizmos.DrawWireCube(mainCellWorldPosition, new Vector3(1f, 0, 1f) * tileSize * .925f);

                Gizmos.DrawWireSphere(mainCellWorldPosition, tileSize * .375f);
            }
        }
    }

    public class TileCounterSnapshot
    {
        /// <summary>
        /// Built by the protected constructor, so it holds only what the field initializer creates.
        /// </summary>
        public static readonly TileCounterSnapshot DEFAULT = new TileCounterSnapshot();

        /// <summary>
        /// Holds one dictionary per scope, indexed by (int)Scope and mapping tile id to placement
        /// count. GetCount and the copy constructor index this list directly, so the initializer
        /// must create every entry.
        /// </summary>
        protected List<Dictionary<string, int>> m_counters = ListUtils.Create<Dictionary<string, int>>(3);

        protected TileCounterSnapshot()
        {
        }
        /// <summary>
        /// Makes a deep copy: each dictionary is replaced by a new one with the same entries, so
        /// later increments on either side leave the other unchanged.
        /// </summary>
        public TileCounterSnapshot(TileCounterSnapshot o)
        {
            for (int i = o.m_counters.Count, I = 0; I < i; ++I)
            {
                m_counters[I] = new Dictionary<string, int>(o.m_counters[I]);
            }
        }

        public int GetCount(string id, Scope scope)
        {
            Dictionary<string, int> dict = m_counters[(int)scope];
            if (dict.ContainsKey(id))
            {
                return dict[id];
            }
            return 0;
        }

        /// <summary>
        /// Replaces the counter's dictionaries with copies of this snapshot's, rolling the counter
        /// back to the captured counts. The snapshot stays reusable afterward.
        /// </summary>
        public void ApplyTo(TileCounter o)
        {
            o.m_counters.Clear();
            foreach (Dictionary<string, int> d in m_counters)
            {
                o.m_counters.Add(new Dictionary<string, int>(d));
            }
        }

        /// <summary>
        /// Writes one segment per scope, giving the number of distinct ids and the sum of their
        /// counts. For example, {a:2, b:1} gives "2 objs with total of 3 counts - ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (Dictionary<string, int> d in m_counters)
            {
                int qty = 0;
                foreach (int i in d.Values)
                {
                    qty += i;
                }
                builder.Append($"{d.Count} objs with total of {qty} counts - ");
            }
            return builder.ToString();
        }
    }

    public class TileCounter : TileCounterSnapshot
    {
        public TileCounter() {}

        public TileCounterSnapshot GetSnapshot()
        {
            return new TileCounterSnapshot(this);
        }

        /// <summary>
        /// Placement is allowed while the count in the rarity's scope is strictly below its
        /// quantity. With quantity 2, a count of 1 allows it and a count of 2 refuses it.
        /// </summary>
        public bool CanPlaceTile(Tile tile)
        {
            TileRarity rarity = tile.GetTileRarity();
            string id = tile.GetId();
            return GetCount(id, rarity.GetScope()) < rarity.GetQty();
        }

        /// <summary>
        /// Each placement is counted in every scope's dictionary at once, and an id seen for the
        /// first time is added with 1.
        /// </summary>
        public void IncrementCount(Tile tile)
        {
            string id = tile.GetId();
            foreach (Dictionary<string, int> d in m_counters)
            {
                if (d.TryGetValue(id, out int i))
                {
                    ++d[id];
                }
                else
                {
                    d.Add(id, 1);
                }
            }
        }

        /// <summary>
        /// Clears the given scope and every scope at a higher index. With three scopes, resetting
        /// index 1 clears 1 and 2 but leaves 0.
        /// </summary>
        public void Reset(Scope scope)
        {
            for (int i = (int)scope, iMax = m_counters.Count; i < iMax; ++i)
                m_counters[i].Clear();
        }
    }
}
