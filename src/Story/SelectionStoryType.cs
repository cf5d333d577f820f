/*
 * A serializable selection of a StoryType value that defaults to ASSISTANCE when created without
 * an argument.
 */
using Assets.Code.Utils.Serialization;
using System;

namespace Assets.Code.Story
{
    [Serializable]
    public class SelectionStoryType : SelectionCustomEnum<StoryType>
    {
        // ------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------
        
        public SelectionStoryType()
            : base(StoryType.ASSISTANCE)
        {
        }

        public SelectionStoryType(StoryType value)
            : base(value)
        {
        }
        
        /// <summary>
        /// Each conversion creates a new instance, so a StoryType can be assigned wherever a
        /// SelectionStoryType is expected.
        /// </summary>
        public static implicit operator SelectionStoryType(StoryType enumVal)
        {
            return new SelectionStoryType(enumVal);
        }
    }
}
