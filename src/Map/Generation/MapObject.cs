/*
 * Base class for objects placed on the map grid. It adds a MapObjectType and an optional tile
 * behaviour to GridObject, and can be built from either a shape description or a shape
 * permutation. Methods that reach the tile fall back when it is null: no variation, a zero
 * position with an error log, a placeholder name, or no activation change. The type also picks the
 * gizmo color.
 */
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Map.Generation.Biome;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public abstract class MapObject : GridObject<MapObject>
    {
        MapObjectType m_type;
        TileBhv<SelectionGridShape> m_tile;

        public MapObject(TileBhv<SelectionGridShape> tile, Cell<MapObject> mainCell, GridShapeDescription shape, MapObjectType type)
            : base(mainCell, shape)
        {
            m_type = type;
            m_tile = tile;
        }
        public MapObject(TileBhv<SelectionGridShape> tile, Cell<MapObject> mainCell, ShapePermutation permutation, MapObjectType type)
            : base(mainCell, permutation)
        {
            m_type = type;
            m_tile = tile;
        }

        public MapObjectType GetMapObjType()
        {
            return m_type;
        }
        public TileBhv<SelectionGridShape> GetTile()
        {
            return m_tile;
        }
        public BiomeVariationType GetBiomeVariationType()
        {
            BiomeVariationType variationType = BiomeVariationType.NONE;
            // With no tile, NONE is returned.
            if (m_tile != null)
            {
                variationType = m_tile.VariationType;
            }
            return variationType;
        }

        public Vector3 GetPosition()
        {
            Vector3 worldPos = Vector3.zero;
            if (m_tile != null)
            {
                worldPos = m_tile.transform.position;
            }
            else
            {
                // Logs and returns Vector3.zero, so callers get the world origin for an object
                // without a tile.
                Debug.LogError("No Position - MapObj is " + GetType().Name);
            }
            return worldPos;
        }
        public string GetGameObjectName()
        {
            string name;
            if (m_tile != null)
            {
                name = m_tile.gameObject.name;
            }
            else
            {
                name = "No GameObject - MapObj is " + GetType().Name;
            }
            return name;
        }
        public void Activate()
        {
            if (m_tile != null)
            {
                // Toggles the tile's whole GameObject; does nothing when there is no tile.
                m_tile.gameObject.SetActive(true);
            }
        }
        public void Deactivate()
        {
            if (m_tile != null)
            {
                m_tile.gameObject.SetActive(false);
            }
        }

        public override string ToString()
        {
            Cell<MapObject> mainCell = GetMainCell();
            // The main cell may be null, in which case only the type is printed.
            if (mainCell != null)
            {
                return m_type.ToString() + " " + mainCell.ToString();
            }
            return m_type.ToString();
        }
        protected override Color GetGizmoColor()
        {
            // Types without a case here fall back to the base gizmo color.
            switch (m_type)
            {
                case MapObjectType.DECOR:
                    return Color.blue;
                case MapObjectType.NODE:
                    return Color.cyan;
                case MapObjectType.ROAD:
                    return Color.red;
                case MapObjectType.SCAFFOLD:
                    return Color.green;
                case MapObjectType.OBSTACLE:
                    return Color.gray;
                default:
                    return base.GetGizmoColor();
            }
        }
    }
}
