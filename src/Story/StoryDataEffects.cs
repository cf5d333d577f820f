using Assets.Code.Effect;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Story
{
    /// <summary>
    /// Effect groups attached to a story choice, looked up by the choice's id. Only groups handled
    /// by the base container are parsed.
    /// </summary>
    public class StoryDataEffects : EffectDataContainer<StoryDataEffectType>
    {
        public StoryDataEffects() : base()
        {
        }

        public StoryDataEffects(string parseId, string csvText) : base(parseId, csvText)
        {
        }

        public override int EFFECT_TYPE_COUNT => StoryDataEffectType.COUNT;

        protected override bool CsvParseLineInternal(string key, string[] cells)
        {
            return false;
        }

        protected override void SetSourceInternal(SourceType sourceType, string sourceId)
        {
            //no-op
        }

        protected override bool ValidateInternal()
        {
            bool isValidDefinition = true;
            // A container with no effect groups is reported, since it means an effects row with
            // nothing in it.
            if (EffectGroups.IsEmpty())
            {
                ValidationCheckUtils.LogValidationFail($"StoryDataEffects: " + m_Id + " has no effects defined and should be deleted");
                isValidDefinition = false;
            }
            return isValidDefinition;
        }
    }

    public class StoryDataEffectType : EffectType<StoryDataEffectType>
    {
        public StoryDataEffectType(string name) : base(name) { }
        /// <summary>
        /// The count covers every instance created so far, so it depends on the static fields below
        /// being initialized first.
        /// </summary>
        public static int COUNT => CustomEnum<StoryDataEffectType>.GetInstanceCount();

        [StaticInitializer]
        public static readonly StoryDataEffectType SELECTION_ACTOR = new StoryDataEffectType("selection_actor");
        public static readonly StoryDataEffectType SELECTION_ACTOR_COMBAT = new StoryDataEffectType("selection_actor_combat");
        public static readonly StoryDataEffectType PARTY_ACTOR = new StoryDataEffectType("party_actor");
        public static readonly StoryDataEffectType PARTY_ACTOR_COMBAT = new StoryDataEffectType("party_actor_combat");
        public static readonly StoryDataEffectType ENEMY_ACTOR = new StoryDataEffectType("enemy_actor");
    }
}
