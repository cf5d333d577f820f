/*
 * Holds inspector-tuned spacing settings for map rows and turns them into random layouts.
 * RowGenerationData wraps a RowSpacingGenerationData and a skirt-to-heavy-tile ratio.
 * RowSpacingGenerationData estimates the tallest row from the upper bounds of its ranges, rolls
 * the gaps before and after rows, pads the heights around a lane row up to a minimum, and lays out
 * node and lane x positions outward from the column center. When both the map generation overrides
 * pref and the short map pref are on, several getters return 0 or RangeI.ONE instead of the
 * serialized values. Optional RowOverride values replace others for a single row.
 */
using System.Collections.Generic;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
  [System.Serializable]
  public class RowGenerationData
  {
    public RowSpacingGenerationData GetRowSpacing()
    {
      return m_rowSpacing;
    }

    public int GetMaxRowHeight(int maxNodesPerRow)
    {
      return m_rowSpacing.GetMaxRowHeight(maxNodesPerRow);
    }
    //we set this ratio to either 3 or 4 so that whenever we scroll a heavy tile out of bounds we do not spawn a new one prematurely.
    //increase to 4 on playtest. (note: if you're doing that, make hfills as good as possible because of the amount they are gonna appear. also 5 maybe to help with combat)
    //we might want to make this depend on the (road length rand - road height) to alleviate subtle lag
    public int GetSkirtToHeavyTileStepRatio()
    {
      return m_skirtToHeavyTileStepRatio;
    }

    [SerializeField]
    private RowSpacingGenerationData m_rowSpacing = new RowSpacingGenerationData();
    [SerializeField]
    private int m_skirtToHeavyTileStepRatio = 4;
  }

  [System.Serializable]
  public class RowSpacingGenerationData
  {
    [Range(0, 100)]
    [SerializeField]
    private int m_minHeightOfRows;
    [Range(0, 20)]
    [SerializeField]
    private int m_additionalNodeSlots = 3;
    [Range(0, 20)]
    [SerializeField]
    private int m_additionalLaneSlots = 1;
    [Range(5, 1000)]
    [SerializeField]
    private int m_sideBuffer = 5;
    /// <summary>
    /// Rolled once per lane row in ApplyBoundsToPreAndPostLaneHeights; its upper bound also adds to
    /// the row height estimate.
    /// </summary>
    [RangeBounds(1, 1000)]
    [SerializeField]
    private RangeI m_laneBuffer = new RangeI(1,1);
    [RangeBounds(4, 1000)]
    [SerializeField]
    private RangeI m_distBetweenNodes = new RangeI(4, 6);
    [RangeBounds(3, 1000)]
    [SerializeField]
    private RangeI m_distBetweenLanes = new RangeI(3, 4);
    [RangeBounds(1, 1000)]
    [SerializeField]
    private RangeI m_distBeforeRow = new RangeI(2, 2);
    [RangeBounds(1, 1000)]
    [SerializeField]
    [InspectorHelpBox("This value should always be at least 4 in biomes with intersections")]
    private RangeI m_distAfterRow = new RangeI(4, 4);

    //we want rows to be divisble by 2 and to have 6 tiles of road and maybe 2 more rows between road.
    public int GetMaxRowHeight(int maxNodesPerRow)
    {
      var minRoadHeight = m_minHeightOfRows;
      // Worked example with the defaults and maxNodesPerRow 3: node width (3+3)*(6+1)=42 and lane
      // width (5+1)*(4+1)=30, averaged and rounded up to 36. The height is then 36*2+2+1+4+1=80,
      // which beats the default minimum of 0. The fields are read directly, so short-map mode does
      // not lower this estimate.
      var maxNodeRowWidth = (maxNodesPerRow + m_additionalNodeSlots) * (m_distBetweenNodes.m_max + 1);
      var maxLaneRowWidth = ((maxNodesPerRow*2-1) + m_additionalLaneSlots) * (m_distBetweenLanes.m_max + 1);
      var maxRowWidthRow = Mathf.CeilToInt((maxNodeRowWidth + maxLaneRowWidth) * 0.5f);
      var maxHeightOfRowsBetweenNextNodeRow = m_distBeforeRow.m_max;
      var maxHeightOfRowsBetweenPrevNodeRow = m_distAfterRow.m_max;
      var maxLaneBuffer = m_laneBuffer.m_max;
      var maxRoadHeight =
        (maxRowWidthRow * 2) 
        + maxHeightOfRowsBetweenNextNodeRow 
        + 1 //mb have 1 intersect tile at least 
        + maxHeightOfRowsBetweenPrevNodeRow
        + maxLaneBuffer;

      return MathUtils.Max(minRoadHeight, maxRoadHeight);
    }

    private bool IsTestingWithShortMap()
    {
      // Both prefs must be set; either one alone keeps the serialized values.
      return TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_OVERRIDES) 
        && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_SHORT_MAP);
    }

    public int RollDistBeforeRow(IRandomIdentifierContainer randomIdentifier)
    {
      return GetDistBeforeRow().GetRandomValue(randomIdentifier);
    }

    public int RollDistAfterRow(IRandomIdentifierContainer randomIdentifier)
    {
      return GetDistAfterRow().GetRandomValue(randomIdentifier);
    }

    public int GetAdditionalNodeSlots()
    {
      if (IsTestingWithShortMap())
      {
        return 0;
      }
      return m_additionalNodeSlots;
    }

    public int GetAdditionalLaneSlots()
    {
      if (IsTestingWithShortMap())
      {
        return 0;
      }
      return m_additionalLaneSlots;
    }

    public int GetSideBuffer()
    {
      return m_sideBuffer;
    }

    public int GetMinHeightOfRows()
    {
      if (IsTestingWithShortMap())
      {
        return 0;
      }
      return m_minHeightOfRows;
    }

    public RangeI GetLaneBuffer()
    {
      if (IsTestingWithShortMap())
      {
        return RangeI.ONE;
      }
      return m_laneBuffer;
    }

    public RangeI GetDistBetweenNodes()
    {
      return m_distBetweenNodes;
    }
    
    public RangeI GetDistBetweenLanes()
    {
      return m_distBetweenLanes;
    }
    
    public RangeI GetDistBeforeRow()
    {
      if (IsTestingWithShortMap())
      {
        return RangeI.ONE;
      }
      return m_distBeforeRow;
    }
    
    public RangeI GetDistAfterRow()
    {
      if (IsTestingWithShortMap())
      {
        return RangeI.ONE;
      }
      return m_distAfterRow;
    }

    public void ApplyBoundsToPreAndPostLaneHeights(IRandomIdentifierContainer randomIdentifier, ref int minPreLaneHeight, ref int minPostLaneHeight, RowOverride rowOverride)
    {
      int minHeightOfRows = GetMinHeightOfRows();

      if (rowOverride != null && rowOverride.HasMinHeightOfRowsOverride())
      {
        minHeightOfRows = rowOverride.GetMinHeightOfRowsOverride();
      }

      // The default range is rolled even when an override then replaces the result.
      var laneBuffer = GetLaneBuffer().GetRandomValue(randomIdentifier);

      if (rowOverride != null && rowOverride.HasLaneBufferOverride())
      {
        laneBuffer = rowOverride.GetLaneBufferOverride().GetRandomValue(randomIdentifier);
      }

      // If the heights already reach the minimum, the whole lane buffer goes before the lane.
      // Otherwise the shortfall is split, with the odd unit going after, and the buffer is
      // absorbed into it. For example, minimum 10, pre 2, buffer 1 and post 2 give a shortfall of
      // 5, so pre becomes 4 and post becomes 5, and pre+post+buffer equals 10.
      if (minHeightOfRows <= minPreLaneHeight + laneBuffer + minPostLaneHeight)
      {
        minPreLaneHeight += laneBuffer;
      }
      else
      {
        var heightError = minHeightOfRows - (minPreLaneHeight + laneBuffer + minPostLaneHeight);
        minPreLaneHeight += (heightError / 2);
        minPostLaneHeight += (heightError + 1) / 2;
      }
    }

    public List<int> GenerateLaneXCoords(int numberOfLanes, int numberOfCols, IRandomIdentifierContainer randomIdentifier)
    {
      return GenerateSlotXCoords(numberOfLanes, numberOfCols, GetDistBetweenLanes(), randomIdentifier);
    }

    public List<int> GenerateNodeXCoords(int numberOfNodes, int numberOfCols, IRandomIdentifierContainer randomIdentifier)
    {
      return GenerateSlotXCoords(numberOfNodes, numberOfCols, GetDistBetweenNodes(), randomIdentifier);
    }

    private List<int> GenerateSlotXCoords(int numberOfSlots, int numberOfCols, RangeI distanceBetweenSlots, IRandomIdentifierContainer randomIdentifier)
    {
      // Positions grow outward from numberOfCols/2 and are not clamped to the column range, so
      // wide spacing can produce negative or out-of-range x values.
      var center = numberOfCols / 2;
      var nodePositions = new List<int>();
      var minusPos = center;//mid is more to the right
      var plusPos = center;// | |

      //not pretty. Just produces some results to look at more should come by brushing up on the algorithm
      if (MathUtils.IsOdd(numberOfSlots))
      {
        // An odd count places one slot exactly on the center.
        nodePositions.Add(minusPos);
        numberOfSlots--;
      }
      else
      {
        //even nodes way harder but covers deep front/back cases and center alignment. (less weird results)
        minusPos -= distanceBetweenSlots.GetRandomValue(randomIdentifier) / 2;
        plusPos += (distanceBetweenSlots.GetRandomValue(randomIdentifier) + 1) / 2;

        // The two positions straddle the center using two independent rolls: the rounded-down half
        // of the first goes left and the rounded-up half of the second goes right.
        nodePositions.Add(minusPos);
        nodePositions.Add(plusPos);
        numberOfSlots -= 2;
      }

      // Each pass adds one slot at the front and one at the back, so the list stays in ascending x
      // order. For example, 5 slots, 11 columns and every roll 4 give [5], then [1,5,9], then
      // [-3,1,5,9,13].
      for (int i = 0; i < numberOfSlots; i += 2)
      {
        minusPos -= distanceBetweenSlots.GetRandomValue(randomIdentifier);
        plusPos += distanceBetweenSlots.GetRandomValue(randomIdentifier);

        nodePositions.Insert(0, minusPos);
        nodePositions.Add(plusPos);
      }
      return nodePositions;
    }

    public List<Vector2Int> GenerateNodeCoords(int numberOfNodes, int yCoord, int numberOfCols, IRandomIdentifierContainer randomIdentifier, RowOverride rowOverride = null)
    {
      var nodeCoords = new List<Vector2Int>();
      // Extra candidate positions beyond numberOfNodes; when present, a row override's additional
      // lane slots value takes their place.
      var numAdditionalSlots = GetAdditionalNodeSlots();

      if (rowOverride != null && rowOverride.HasAdditionalLaneSlotsOverride())
      {
        numAdditionalSlots = rowOverride.GetAdditionalLaneSlotsOverride();
      }

      List<int> nodeXCoords = GenerateNodeXCoords(numberOfNodes + numAdditionalSlots, numberOfCols, randomIdentifier);

      // Picks numberOfNodes of the candidate x positions and gives each one the same row y.
      foreach (var nodeCoordX in nodeXCoords.GetRandomSubset(randomIdentifier, numberOfNodes))
      {
        nodeCoords.Add(new Vector2Int(nodeCoordX, yCoord));
      }
      return nodeCoords;
    }
  }
}
