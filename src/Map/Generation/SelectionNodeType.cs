/*
 * Wraps a NodeType as a serializable selection. New instances default to STORY_ASSIST, and a
 * NodeType converts to one implicitly. FromJson reads the selected name and falls back to CACHE
 * when the key is missing or the cast gives null.
 */
using System;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Map.Generation
{
    [Serializable]
    public class SelectionNodeType : SelectionCustomEnum<NodeType>
    {
        public SelectionNodeType() : base(NodeType.STORY_ASSIST) { }
        public SelectionNodeType(NodeType type) : base(type) { }
        public static implicit operator SelectionNodeType(NodeType enumVal)
        {
            return new SelectionNodeType(enumVal);
        }
        public static SelectionNodeType FromJson(JToken token)
        {
            NodeType type = token[SELECTED_NAME_ID] == null ? null : CustomEnum<NodeType>.Cast(token[SELECTED_NAME_ID].Value<string>());
            type = type == null ? NodeType.CACHE : type;
            return new SelectionNodeType(type);
        }
    }
}
