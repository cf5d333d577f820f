/*
 * Makes a GameModeType choice serializable through SelectionCustomEnum, with an implicit
 * conversion that wraps any GameModeType in a new selection.
 */
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Game
{
    [System.Serializable]
    public class SelectionGameModeType : SelectionCustomEnum<GameModeType>
    {
        public SelectionGameModeType(GameModeType initialVal) : base(initialVal)
        {
        }

        public static implicit operator SelectionGameModeType(GameModeType enumVal)
        {
            return new SelectionGameModeType(enumVal);
        }
    }
}
