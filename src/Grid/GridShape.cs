/*
 * Defines a fixed catalog of named cell footprints as static instances of a custom enum. Each
 * instance holds a list of integer tile offsets around an origin, a rotation type and a flip flag.
 * Shapes are built in one of three ways: from explicit offsets, by copying a parent shape's
 * offsets and appending more, or by filling a width-by-height rectangle. C# runs static field
 * initializers in textual order, so every parent must be declared above the shapes that extend it,
 * and the SIZE sentinel and the sorted list must come after all real shapes. Instances answer
 * footprint queries such as bounding dimensions, cell count and the ring of neighbors. They also
 * implement ICellSelector by handing their raw offsets to CellSelectorUtils.
 */
using System.Collections.Generic;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Grid
{
    public class GridShape : CustomEnum<GridShape>, ICellSelector
    {
        #region Enum Setup

        /// <summary>
        /// Root of the 1xN chain. Each later 1xN shape appends one offset, alternating above and
        /// below, so 1X3 spans y -1..1 and 1X4 spans y -1..2. Even lengths therefore reach one tile
        /// further upward.
        /// </summary>
        [StaticInitializer]
        public static readonly GridShape ONE_BY_ONE = new GridShape("1x1", GridRotationType.R_90, true,
            new Vector2Int(0, 0));

        public static readonly GridShape ONE_BY_TWO = new GridShape("1X2", ONE_BY_ONE,
            new Vector2Int(0, 1));

        public static readonly GridShape ONE_BY_THREE = new GridShape("1X3", ONE_BY_TWO,
            new Vector2Int(0, -1));

        public static readonly GridShape ONE_BY_FOUR = new GridShape("1X4", ONE_BY_THREE,
            new Vector2Int(0, 2));

        public static readonly GridShape ONE_BY_FIVE = new GridShape("1X5", ONE_BY_FOUR,
            new Vector2Int(0, -2));

        public static readonly GridShape ONE_BY_SIX = new GridShape("1X6", ONE_BY_FIVE,
            new Vector2Int(0, 3));

        public static readonly GridShape ONE_BY_SEVEN = new GridShape("1X7", ONE_BY_SIX,
            new Vector2Int(0, -3));

        /// <summary>
        /// Extends 1X4 with a second column at x 1 covering y 0..1, giving six tiles in a 2x4 box
        /// (x 0..1, y -1..2). Through DX7 the second column stays two tiles shorter than the first,
        /// e.g. DX5 has y -2..2 beside y -1..1.
        /// </summary>
        public static readonly GridShape D_FOUR = new GridShape("Dx4", ONE_BY_FOUR, 
            new Vector2Int(1, 0), new Vector2Int(1, 1));

        public static readonly GridShape D_FIVE = new GridShape("DX5", D_FOUR,
            new Vector2Int(0, -2), new Vector2Int(1, -1));

        public static readonly GridShape D_SIX = new GridShape("DX6", D_FIVE,
            new Vector2Int(0, 3), new Vector2Int(1, 2));

        public static readonly GridShape D_SEVEN = new GridShape("DX7", D_SIX,
            new Vector2Int(0, -3), new Vector2Int(1, -2));

        /// <summary>
        /// Two-wide chain anchored at its bottom-left tile. Each step adds a full row above, so 2xN
        /// spans x 0..1 and y 0..N-1, unlike the 1xN chain, which grows in both directions.
        /// </summary>
        public static readonly GridShape TWO_BY_ONE = new GridShape("2x1", GridRotationType.R_90, true,
            new Vector2Int(0, 0), new Vector2Int(1, 0));

        public static readonly GridShape TWO_BY_TWO = new GridShape("2x2", TWO_BY_ONE,
            new Vector2Int(0, 1), new Vector2Int(1, 1));

        public static readonly GridShape TWO_BY_THREE = new GridShape("2x3", TWO_BY_TWO,
            new Vector2Int(0, 2), new Vector2Int(1, 2));

        public static readonly GridShape TWO_BY_FOUR = new GridShape("2x4", TWO_BY_THREE,
            new Vector2Int(0, 3), new Vector2Int(1, 3));

        public static readonly GridShape TWO_BY_FIVE = new GridShape("2x5", TWO_BY_FOUR,
            new Vector2Int(0, 4), new Vector2Int(1, 4));

        public static readonly GridShape TWO_BY_SIX = new GridShape("2x6", TWO_BY_FIVE,
            new Vector2Int(0, 5), new Vector2Int(1, 5));

        public static readonly GridShape TWO_BY_SEVEN = new GridShape("2x7", TWO_BY_SIX,
            new Vector2Int(0, 6), new Vector2Int(1, 6));

        /// <summary>
        /// Three-wide chain centered on x but growing only upward, so 3xN spans x -1..1 and y
        /// 0..N-1. Its first tile (0,0) is the bottom-middle cell, which GetDefaultMainCell
        /// returns.
        /// </summary>
        public static readonly GridShape THREE_BY_ONE = new GridShape("3x1", GridRotationType.R_90, true,
            new Vector2Int(0, 0), new Vector2Int(-1, 0), new Vector2Int(1, 0));

        public static readonly GridShape THREE_BY_TWO = new GridShape("3x2", THREE_BY_ONE,
            new Vector2Int(0, 1), new Vector2Int(-1, 1), new Vector2Int(1, 1));

        public static readonly GridShape THREE_BY_THREE = new GridShape("3x3", THREE_BY_TWO,
            new Vector2Int(0, 2), new Vector2Int(-1, 2), new Vector2Int(1, 2));

        public static readonly GridShape THREE_BY_FOUR = new GridShape("3x4", THREE_BY_THREE,
            new Vector2Int(0, 3), new Vector2Int(-1, 3), new Vector2Int(1, 3));

        public static readonly GridShape THREE_BY_FIVE = new GridShape("3x5", THREE_BY_FOUR,
            new Vector2Int(0, 4), new Vector2Int(-1, 4), new Vector2Int(1, 4));

        public static readonly GridShape THREE_BY_SIX = new GridShape("3x6", THREE_BY_FIVE,
            new Vector2Int(0, 5), new Vector2Int(-1, 5), new Vector2Int(1, 5));

        public static readonly GridShape THREE_BY_SEVEN = new GridShape("3x7", THREE_BY_SIX,
            new Vector2Int(0, 6), new Vector2Int(-1, 6), new Vector2Int(1, 6));

        /// <summary>
        /// Reuses 3X2 (y 0..1) and adds a row at y -1, giving nine tiles spanning y -1..1, centered
        /// on the origin, while 3x3 spans y 0..2.
        /// </summary>
        public static readonly GridShape THREE_BY_THREE_CENTERED = new GridShape("3x3_centered", THREE_BY_TWO,
            new Vector2Int(0, -1), new Vector2Int(-1, -1), new Vector2Int(1, -1));

        /// <summary>
        /// Uses the rectangle constructor: tiles are generated around the origin rather than
        /// listed, so the constructor decides where odd and even sizes sit.
        /// </summary>
        public static readonly GridShape FOUR_BY_FOUR = new GridShape("4x4", GridRotationType.R_90, true, 4, 4);
        public static readonly GridShape FOUR_BY_FIVE = new GridShape("4x5", GridRotationType.R_90, true, 4, 5);
        public static readonly GridShape FIVE_BY_FIVE = new GridShape("5x5", GridRotationType.R_90, true, 5, 5);
        public static readonly GridShape SIX_BY_SIX = new GridShape("6x6", GridRotationType.R_90, true, 6, 6);
        public static readonly GridShape SEVEN_BY_SEVEN = new GridShape("7x7", GridRotationType.R_90, true, 7, 7);
        public static readonly GridShape EIGHT_BY_EIGHT = new GridShape("8x8", GridRotationType.R_90, true, 8, 8);
        public static readonly GridShape NINE_BY_NINE = new GridShape("9x9", GridRotationType.R_90, true, 9, 9);
        public static readonly GridShape TEN_BY_TEN = new GridShape("10x10", GridRotationType.R_90, true, 10, 10);
        public static readonly GridShape ELEVEN_BY_ELEVEN = new GridShape("11x11", GridRotationType.R_90, true, 11, 11);
        public static readonly GridShape TWELVE_BY_TWELVE = new GridShape("12x12", GridRotationType.R_90, true, 12, 12);
        public static readonly GridShape THIRTEEN_BY_THIRTEEN = new GridShape("13x13", GridRotationType.R_90, true, 13, 13);
        public static readonly GridShape THIRTEEN_BY_TWENTY = new GridShape("13x20", GridRotationType.R_90, true, 13, 20);

        public static readonly GridShape SEVEN_BY_FOUR = new GridShape("7x4", GridRotationType.R_90, true, 7, 4);
        public static readonly GridShape FOUR_BY_SEVEN = new GridShape("4x7", GridRotationType.R_90, true, 4, 7);
        public static readonly GridShape FIVE_BY_SEVEN = new GridShape("5x7", GridRotationType.R_90, true, 5, 7);
        public static readonly GridShape SIX_BY_SEVEN = new GridShape("6x7", GridRotationType.R_90, true, 6, 7);

        public static readonly GridShape THREE_BY_EIGHT = new GridShape("3x8", GridRotationType.R_90, true, 3, 8);
        public static readonly GridShape FIVE_BY_EIGHT = new GridShape("5x8", GridRotationType.R_90, true, 5, 8);
        public static readonly GridShape SEVEN_BY_EIGHT = new GridShape("7x8", GridRotationType.R_90, true, 7, 8);

        public static readonly GridShape THREE_BY_NINE = new GridShape("3x9", GridRotationType.R_90, true, 3, 9);
        public static readonly GridShape FIVE_BY_NINE = new GridShape("5x9", GridRotationType.R_90, true, 5, 9);
        public static readonly GridShape SEVEN_BY_NINE = new GridShape("7x9", GridRotationType.R_90, true, 7, 9);

        /// <summary>
        /// The _No_Rot rectangles use GridRotationType.NONE, so GetLargestHeight counts only their
        /// y extent; the three longest also pass false for flipping.
        /// </summary>
        public static readonly GridShape FIVE_BY_NINE_NO_ROT = new GridShape("5x9_No_Rot", GridRotationType.NONE, true, 5, 9);
        public static readonly GridShape FIVE_BY_TEN_NO_ROT = new GridShape("5x10_No_Rot", GridRotationType.NONE, true, 5, 10);
        public static readonly GridShape FIVE_BY_ELEVEN_NO_ROT = new GridShape("5x11_No_Rot", GridRotationType.NONE, true, 5, 11);
        public static readonly GridShape FIVE_BY_TWELVE_NO_ROT = new GridShape("5x12_No_Rot", GridRotationType.NONE, true, 5, 12);
        public static readonly GridShape FIVE_BY_SIXTEEN_NO_ROT = new GridShape("5x16_No_Rot", GridRotationType.NONE, false, 5, 16);
        public static readonly GridShape FIVE_BY_THIRTY_FOUR_NO_ROT = new GridShape("5x34_No_Rot", GridRotationType.NONE, false, 5, 34);
        public static readonly GridShape FIVE_BY_THIRTY_SEVEN_NO_ROT = new GridShape("5x37_No_Rot", GridRotationType.NONE, false, 5, 37);


        /// <summary>
        /// Two tiles with a gap. Dims are the bounding box, so this reports 3x1 while
        /// GetNumberOfCells is 2, and sorting treats it like any other two-tile shape.
        /// </summary>
        public static readonly GridShape BRIDGE_101 = new GridShape("Bridge_101", GridRotationType.R_90, true,
            new Vector2Int(0, 0), new Vector2Int(2, 0));

        public static readonly GridShape BRIDGE_DIAG = new GridShape("Bridge_Diag", GridRotationType.R_90, true,
            new Vector2Int(0, 0), new Vector2Int(2, 2));

        public static readonly GridShape TETRIS_T = new GridShape("Tetris_T", GridRotationType.R_90, true,
            new Vector2Int(0, 0), new Vector2Int(-1, 0), new Vector2Int(1, 0), new Vector2Int(0, 1));

        /// <summary>
        /// Starts from the three-tile column of 1X3 (x 0, y -1..1) and adds a column at x 1 shifted
        /// up one (y 0..2). Each later DIAG step adds another column one further right and one
        /// higher, so Diag_3 spans x 0..2, y -1..3.
        /// </summary>
        public static readonly GridShape DIAG_2 = new GridShape("Diag_2", ONE_BY_THREE,
            new Vector2Int(1, 2), new Vector2Int(1, 1), new Vector2Int(1, 0));

        public static readonly GridShape DIAG_3 = new GridShape("Diag_3", DIAG_2,
            new Vector2Int(2, 3), new Vector2Int(2, 2), new Vector2Int(2, 1));

        public static readonly GridShape DIAG_4 = new GridShape("Diag_4", DIAG_3,
            new Vector2Int(3, 4), new Vector2Int(3, 3), new Vector2Int(3, 2));

        public static readonly GridShape DIAG_5 = new GridShape("Diag_5", DIAG_4,
            new Vector2Int(4, 5), new Vector2Int(4, 4), new Vector2Int(4, 3));

        public static readonly GridShape DIAG_6 = new GridShape("Diag_6", DIAG_5,
            new Vector2Int(5, 6), new Vector2Int(5, 5), new Vector2Int(5, 4));

        /// <summary>
        /// R_180 shapes contribute only their y extent to GetLargestHeight.
        /// </summary>
        public static readonly GridShape VERT_2 = new GridShape("Vert_2", GridRotationType.R_180, true,
            new Vector2Int(0, 0), new Vector2Int(0, 1));

        public static readonly GridShape VERT_3 = new GridShape("Vert_3", GridRotationType.R_180, true,
            new Vector2Int(0, 0), new Vector2Int(0, 1), new Vector2Int(0, -1));

        public static readonly GridShape HORZ_2 = new GridShape("Horz_2", GridRotationType.R_180, true,
            new Vector2Int(0, 0), new Vector2Int(1, 0));

        public static readonly GridShape HORZ_3 = new GridShape("Horz_3", GridRotationType.R_180, true,
            new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(-1, 0));

        /// <summary>
        /// TR_NO_ROT below is this shape with every offset negated; both use rotation NONE.
        /// </summary>
        public static readonly GridShape BL_NO_ROT = new GridShape("BL_No_Rot", GridRotationType.NONE, true,
            new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(0, 1));

        public static readonly GridShape TR_NO_ROT = new GridShape("TR_No_Rot", GridRotationType.NONE, true,
            new Vector2Int(0, 0), new Vector2Int(-1, 0), new Vector2Int(0, -1));

        public static readonly GridShape L_BRANCH = new GridShape("L_Branch", GridRotationType.R_180, true,
            new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(0, 1));

        public static readonly GridShape W_BRANCH = new GridShape("W_Branch", GridRotationType.R_180, true,
            new Vector2Int(0, 0), new Vector2Int(-1, 0), new Vector2Int(1, 0), new Vector2Int(0, 1));

        /// <summary>
        /// Preview chain: each _N step appends one tile further down the x 1 column, so
        /// Node_Left_Preview_5 runs down x 1 from y 0 to -4 beside the origin tile. The postview
        /// chain below is the same with y growing upward.
        /// </summary>
        public static readonly GridShape NODE_LEFT_PREVIEW_2 = new GridShape("Node_Left_Preview_2", GridRotationType.NONE, true,
            new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(1, -1));

        public static readonly GridShape NODE_LEFT_PREVIEW_3 = new GridShape("Node_Left_Preview_3", NODE_LEFT_PREVIEW_2,
            new Vector2Int(1, -2));

        public static readonly GridShape NODE_LEFT_PREVIEW_4 = new GridShape("Node_Left_Preview_4", NODE_LEFT_PREVIEW_3,
            new Vector2Int(1, -3));

        public static readonly GridShape NODE_LEFT_PREVIEW_5 = new GridShape("Node_Left_Preview_5", NODE_LEFT_PREVIEW_4,
            new Vector2Int(1, -4));

        /// <summary>
        /// Adds the mirrored column at x -1, so a _Both variant at step N holds 2N+1 tiles, e.g. 5
        /// at step 2 and 7 at step 3.
        /// </summary>
        public static readonly GridShape NODE_BOTH_PREVIEW_2 = new GridShape("Node_Both_Preview_2", NODE_LEFT_PREVIEW_2,
            new Vector2Int(-1, 0), new Vector2Int(-1, -1));

        public static readonly GridShape NODE_BOTH_PREVIEW_3 = new GridShape("Node_Both_Preview_3", NODE_BOTH_PREVIEW_2,
            new Vector2Int(-1, -2), new Vector2Int(1, -2));

        public static readonly GridShape NODE_BOTH_PREVIEW_4 = new GridShape("Node_Both_Preview_4", NODE_BOTH_PREVIEW_3,
            new Vector2Int(-1, -3), new Vector2Int(1, -3));

        public static readonly GridShape NODE_BOTH_PREVIEW_5 = new GridShape("Node_Both_Preview_5", NODE_BOTH_PREVIEW_4,
            new Vector2Int(-1, -4), new Vector2Int(1, -4));

        public static readonly GridShape NODE_LEFT_POSTVIEW_2 = new GridShape("Node_Left_Postview_2", GridRotationType.NONE, true,
            new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(1, 1));

        public static readonly GridShape NODE_LEFT_POSTVIEW_3 = new GridShape("Node_Left_Postview_3", NODE_LEFT_POSTVIEW_2,
            new Vector2Int(1, 2));

        public static readonly GridShape NODE_LEFT_POSTVIEW_4 = new GridShape("Node_Left_Postview_4", NODE_LEFT_POSTVIEW_3,
            new Vector2Int(1, 3));

        public static readonly GridShape NODE_LEFT_POSTVIEW_5 = new GridShape("Node_Left_Postview_5", NODE_LEFT_POSTVIEW_4,
            new Vector2Int(1, 4));

        public static readonly GridShape NODE_BOTH_POSTVIEW_2 = new GridShape("Node_Both_Postview_2", NODE_LEFT_POSTVIEW_2,
            new Vector2Int(-1, 0), new Vector2Int(-1, 1));

        /// <summary>
        /// This step adds (-1,2) alongside (1,2), so both postview columns grow upward. Dims are
        /// computed from the tiles, so the height spans y 0..2.
        /// </summary>
        public static readonly GridShape NODE_BOTH_POSTVIEW_3 = new GridShape("Node_Both_Postview_3", NODE_BOTH_POSTVIEW_2,
            new Vector2Int(-1, 2), new Vector2Int(1, 2));

        public static readonly GridShape NODE_BOTH_POSTVIEW_4 = new GridShape("Node_Both_Postview_4", NODE_BOTH_POSTVIEW_3,
            new Vector2Int(-1, 3), new Vector2Int(1, 3));

        public static readonly GridShape NODE_BOTH_POSTVIEW_5 = new GridShape("Node_Both_Postview_5", NODE_BOTH_POSTVIEW_4,
            new Vector2Int(-1, 4), new Vector2Int(1, 4));

        /// <summary>
        /// Adds two tiles under each outer column of 3x3, leaving row y -1 and the middle column
        /// below y 0 empty. The bounding box is x -1..1 by y -3..2, so dims are 3x6 for 13 tiles.
        /// </summary>
        public static readonly GridShape NODE_BRIDGE = new GridShape("Node_Bridge", THREE_BY_THREE,
            new Vector2Int(-1, -2), new Vector2Int(1, -2), new Vector2Int(-1, -3), new Vector2Int(1, -3));

        public static readonly GridShape NODE_L_2 = new GridShape("Node_L_2", GridRotationType.R_90, true,
            new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(1, -1));

        /// <summary>
        /// Plus shape of five tiles around the origin. DIST_2 adds the four diagonals and the four
        /// tiles two steps out along the axes, i.e. every offset with |x|+|y| &lt;= 2: 13 tiles in
        /// a 5x5 box.
        /// </summary>
        public static readonly GridShape DIST_1 = new GridShape("Dist1", GridRotationType.R_90, true,
            new Vector2Int(0, 0), new Vector2Int(0, -1), new Vector2Int(-1, 0), new Vector2Int(1, 0),
            new Vector2Int(0, 1));

        public static readonly GridShape DIST_2 = new GridShape("Dist2", DIST_1,
            new Vector2Int(-1, -1), new Vector2Int(1, -1), new Vector2Int(-1, 1), new Vector2Int(1, 1),
            new Vector2Int(-2, 0), new Vector2Int(2, 0), new Vector2Int(0, -2), new Vector2Int(0, 2));

        /// <summary>
        /// Rectangle of width 17 and height 1: the tiles run x -8..8 on row y 0.
        /// </summary>
        public static readonly GridShape STAGE_COACH_RESET = new GridShape("Stage_Coach_Reset", GridRotationType.R_180, true,
            17, 1);

        /// <summary>
        /// Sentinel with no name and no tiles, so its dims are zero. Both loops below use its
        /// EnumValue as the exclusive upper bound when walking shapes through Cast, so it must stay
        /// declared after every real shape.
        /// </summary>
        public static readonly GridShape SIZE = new GridShape(null, GridRotationType.NONE, false);

        /// <summary>
        /// Must stay below SIZE: its initializer calls CreateShapeListInOrderOfSize, which reads
        /// SIZE and would find it still null if this line came first.
        /// </summary>
        public static readonly List<GridShape> SHAPES_IN_ORDER_OF_SIZE = CreateShapeListInOrderOfSize();

        private static List<GridShape> CreateShapeListInOrderOfSize()
        {
            var list = new List<GridShape>();
            for (int i = 0; i < SIZE.EnumValue; ++i)
            {
                GridShape shape = Cast(i);
                list.Add(shape);
            }

            // Uses the CompareTo override below, which orders by descending tile count, so the
            // largest shapes come first.
            list.Sort();
            return list;
        }

        /// <summary>
        /// Largest y extent over all shapes walked, starting from 1, so the result is never below
        /// 1.
        /// </summary>
        public static int GetLargestHeight()
        {
            var maxHeight = 1;
            for (int i = 0; i < SIZE.EnumValue; ++i)
            {
                GridShape shape = Cast(i);
                var dims = shape.GetDims();
                // For R_90 shapes both axes count, since the width may become the height: 13x20
                // yields 20 and 7x4 yields 7. Any other rotation type counts only dims.y, so the
                // 17x1 R_180 shape adds just 1.
                if (shape.m_rotationType == GridRotationType.R_90)
                {
                    maxHeight = Mathf.Max(maxHeight, dims.x, dims.y);
                }
                else
                {
                    maxHeight = Mathf.Max(maxHeight, dims.y);
                }
            }

            return maxHeight;
        }

        #endregion

        /// <summary>
        /// Offsets relative to the shape's origin, kept in insertion order. The first entry is the
        /// default main cell, and derived shapes keep their parent's entries first, so a parent's
        /// indices from GetCoordIndex stay the same in its children.
        /// </summary>
        private readonly GridRotationType m_rotationType;
        private readonly List<Vector2Int> m_tilePositions;

        /// <summary>
        /// Bounding-box size in tiles, set once during construction.
        /// </summary>
        private Vector2Int m_dims;

        private bool m_canFlip = true;

        /// <summary>
        /// The params array is copied into a new list, so the caller's array is not shared. With no
        /// offsets, as for SIZE, dims become zero.
        /// </summary>
        private GridShape(string name, GridRotationType rotationType, bool canFlip, params Vector2Int[] tilePositions) : base(name)
        {
            m_canFlip = canFlip;
            m_rotationType = rotationType;

            m_tilePositions = new List<Vector2Int>(tilePositions);
            CalculateDims();
        }

        /// <summary>
        /// Inherits flip and rotation from the parent and starts from a copy of its offsets, so the
        /// parent is never modified. Offsets are appended without a duplicate check: a repeated
        /// offset would count twice in GetNumberOfCells but leave dims unchanged.
        /// </summary>
        private GridShape(string name, GridShape parentShape, params Vector2Int[] additionalTilePositions) : base(name)
        {
            m_canFlip = parentShape.m_canFlip;
            m_rotationType = parentShape.m_rotationType;

            m_tilePositions = new List<Vector2Int>(parentShape.m_tilePositions);
            m_tilePositions.AddRange(additionalTilePositions);
            CalculateDims();
        }

        /// <summary>
        /// Fills a rectangle with x in [-floor(w/2), ceil(w/2)), and likewise for y. Width 5 gives
        /// -2..2; width 4 gives -2..1, so even sizes extend one more tile on the negative side.
        /// Tiles are added column by column from (xMin, yMin), so the default main cell is the
        /// bottom-left corner, e.g. (-2,-2) for 4x4, not the origin.
        /// </summary>
        private GridShape(string name, GridRotationType rotationType, bool canFlip, int width, int height) : base(name)
        {
            m_canFlip = canFlip;
            m_rotationType = rotationType;

            m_tilePositions = new List<Vector2Int>();
            float xD = width * .5f;
            float yD = height * .5f;

            int xMin = -Mathf.FloorToInt(xD);
            int xMax = Mathf.CeilToInt(xD);
            int yMin = -Mathf.FloorToInt(yD);
            int yMax = Mathf.CeilToInt(yD);

            // Dims come from the arguments rather than CalculateDims; for a full rectangle both
            // give the same value.
            m_dims = new Vector2Int(width, height);
            for (int i = xMin; i < xMax; ++i)
            {
                for (int j = yMin; j < yMax; ++j)
                {
                    m_tilePositions.Add(new Vector2Int(i, j));
                }
            }
        }

        /// <summary>
        /// Inclusive bounding box: max minus min plus one on each axis. Tiles (0,0) and (2,2) give
        /// 3x3.
        /// </summary>
        private void CalculateDims()
        {
            if (m_tilePositions.Count > 0)
            {
                var coord = m_tilePositions[0];
                int minX = coord.x;
                int maxX = coord.x;
                int minY = coord.y;
                int maxY = coord.y;
                for (int i = 1; i < m_tilePositions.Count; ++i)
                {
                    coord = m_tilePositions[i];
                    minX = Mathf.Min(minX, coord.x);
                    maxX = Mathf.Max(maxX, coord.x);
                    minY = Mathf.Min(minY, coord.y);
                    maxY = Mathf.Max(maxY, coord.y);
                }

                m_dims = new Vector2Int(maxX - minX + 1, maxY - minY + 1);
            }
            else
            {
                // An empty shape gets zero dims instead of reading element 0.
                m_dims = Vector2Int.zero;
            }
        }

        public Vector2Int GetDims() { return m_dims; }

        /// <summary>
        /// Counts tiles, not bounding-box area: Bridge_Diag has 2 cells in a 3x3 box.
        /// </summary>
        public int GetNumberOfCells()
        {
            return m_tilePositions.Count;
        }

        public bool CanFlip() { return m_canFlip; }
        public GridRotationType GetRotationType() { return m_rotationType; }

        /// <summary>
        /// Returns the internal list itself behind a read-only interface, in insertion order, with
        /// no copy made.
        /// </summary>
        public IReadOnlyList<Vector2Int> GetTilePositions() {
            return m_tilePositions;
        }

        /// <summary>
        /// Element 0 of the offsets: the first explicit offset, the parent's first for derived
        /// shapes, or the bottom-left corner for rectangles. On a shape with no tiles, such as
        /// SIZE, the list indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public Vector2Int GetDefaultMainCell()
        {
            return m_tilePositions[0];
        }

        /// <summary>
        /// List lookup by value: returns the first matching index in insertion order, or -1 when
        /// the coordinate is not a tile.
        /// </summary>
        public int GetCoordIndex(Vector2Int coord)
        {
            return m_tilePositions.IndexOf(coord);
        }

        /// <summary>
        /// Collects the eight surrounding offsets of every tile into a set, so neighbors shared by
        /// several tiles appear once, then passes the shape's own tiles to RemoveRange. For 1x1 the
        /// set holds the eight cells around (0,0). Results are in shape space; GridShapeDescription
        /// shifts them by its main cell.
        /// </summary>
        public HashSet<Vector2Int> GetNeighborTilePositions() {
            var returnSet = new HashSet<Vector2Int>();
            foreach (var tile in m_tilePositions) {
                returnSet.Add(tile + Vector2Int.up);
                returnSet.Add(tile + Vector2Int.down);
                returnSet.Add(tile + Vector2Int.left);
                returnSet.Add(tile + Vector2Int.right);
                returnSet.Add(tile + Vector2Int.one);
                returnSet.Add(tile - Vector2Int.one);
                returnSet.Add(tile + new Vector2Int(-1, 1));
                returnSet.Add(tile + new Vector2Int(1, -1));
            }
            returnSet.RemoveRange(m_tilePositions);
            return returnSet;
        }

        #region ICellSelector

        /// <summary>
        /// The ICellSelector members pass the raw origin-relative offsets to CellSelectorUtils,
        /// unshifted by any main cell.
        /// </summary>
        public List<Cell<T>> CollectCells<T>(Cell<T> centerCell) where T : GridObject<T> {
           return CellSelectorUtils.CollectCells(centerCell, m_tilePositions);
        }

        public HashSet<Vector2Int> GetNeighborCoords(Vector2Int coords) {
            return CellSelectorUtils.GetNeighborCoords(coords, m_tilePositions);
        }

        public List<Cell<T>> CollectNeighboringCells<T>(Cell<T> centerCell) where T : GridObject<T> {
            return CellSelectorUtils.CollectNeighboringCells(centerCell, m_tilePositions);
        }

        #endregion

        /// <summary>
        /// Orders by descending tile count: the result is o's count minus this count, so a 1-tile
        /// shape compared with a 2-tile one gives 1 and sorts after it. Equal counts fall back to
        /// the base enum comparison.
        /// </summary>
        public override int CompareTo(GridShape o)
        {
            if (m_tilePositions.Count == o.m_tilePositions.Count)
            {
                return base.CompareTo(o);
            }

            return o.m_tilePositions.Count - m_tilePositions.Count;
        }
    }
}
