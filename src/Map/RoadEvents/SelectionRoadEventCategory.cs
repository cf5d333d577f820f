/*
 * Wraps a RoadEventCategory in the serializable selection type, defaults to NONE, and lets a plain
 * category convert implicitly wherever this wrapper is expected.
 */
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Rules;
using Assets.Code.Utils;
using System;
using UnityEngine;

namespace Assets.Code.Map.RoadEvents
{
    [Serializable]
    public class SelectionRoadEventCategory : Utils.Serialization.SelectionCustomEnum<RoadEventCategory>
    {
        public SelectionRoadEventCategory() : base(RoadEventCategory.NONE) { }
        public SelectionRoadEventCategory(RoadEventCategory type) : base(type) { }
        public static implicit operator SelectionRoadEventCategory(RoadEventCategory type) { return new SelectionRoadEventCategory(type); }
    }
}
