/*
 * A serializable selector for an IntersectionState, built on SelectionCustomEnum; the implicit
 * conversion lets an IntersectionState be assigned wherever this selector is expected.
 */
using System;

using Assets.Code.Utils.Serialization;

namespace Assets.Code.Map.Generation.Row
{
    [Serializable]
    public class SelectionIntersectionState : SelectionCustomEnum<IntersectionState>
    {
        public SelectionIntersectionState() : base(null) { }
        public SelectionIntersectionState(IntersectionState intersectionState) : base(intersectionState) { }

        public static implicit operator SelectionIntersectionState(IntersectionState intersectionState)
        {
            return new SelectionIntersectionState(intersectionState);
        }
    }
}
