/*
 * Holds one battle modifier loaded from CSV text: its chance weight, tags, team actor limit and a
 * combat data container. The constructor parses the text. Init must run next to resolve the linked
 * skill effects and external buffs from their libraries and attach them to the container. Validate
 * then reports links that were named but not found.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Combat.BattleModifier
{
	public class BattleModifierDefinition : SerializedLibraryElement<BattleModifierDefinition>
	{
		public readonly float m_Chance;

		private readonly List<string> m_Tags;

		public readonly int m_TeamActorLimit;

		private DataContainer m_DataContainer;

		private readonly string m_ActorDataEffectsId;

		private ActorDataEffects m_ActorDataSkillEffects;

		private readonly string m_ActorDataExternalBuffsId;

		private DataExternalBuffs m_ActorDataExternalBuffs;

		public DataContainer DataContainer
		{
			get
			{
				return m_DataContainer;
			}
		}

		public ActorDataEffects ActorDataSkillEffects
		{
			get
			{
				return m_ActorDataSkillEffects;
			}
		}

		public DataExternalBuffs ActorDataExternalBuffs
		{
			get
			{
				return m_ActorDataExternalBuffs;
			}
		}

		public IReadOnlyList<string> Tags
		{
			get
			{
				return m_Tags;
			}
		}

		public BattleModifierDefinition(string id, string csvText)
			: base(id)
		{
			// Handles no keys of its own: it returns false for every line, so all parsing is left
			// to CsvUtils.
			bool CsvParseLineLocal(string key, string[] cells)
			{
				return false;
			}
			// The container and tag list are created before this object is handed to the parser.
			m_DataContainer = new DataContainer(SourceType.COMBAT);
			m_Tags = new List<string>();
			CsvUtils.ParseText(csvText, m_Id, this, true, CsvParseLineLocal);
		}

		public void Init()
		{
			// When no effects id was parsed, the modifier's own id is the lookup key, so an
			// effects entry with the same name as the modifier is linked without being named.
			m_ActorDataSkillEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_ActorDataEffectsId ?? m_Id);
			if (m_ActorDataSkillEffects != null)
			{
				// Only entries that were found join the container; a missing one leaves its
				// property null.
				m_DataContainer.AddChild(m_ActorDataSkillEffects);
			}
			m_ActorDataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(m_ActorDataExternalBuffsId ?? m_Id);
			if (m_ActorDataExternalBuffs != null)
			{
				m_DataContainer.AddChild(m_ActorDataExternalBuffs);
			}
			// Runs after both children are added so that each child gets the COMBAT source.
			m_DataContainer.SetSourceOfChildren(SourceType.COMBAT, null);
		}

		public override bool Validate()
		{
			bool result = true;
			// Only an explicitly named id that failed to resolve is an error; a miss on the
			// fallback to m_Id is accepted. This check relies on Init having run first.
			if (m_ActorDataEffectsId != null && m_ActorDataSkillEffects == null)
			{
				ValidationCheckUtils.LogValidationFail($"BattleModifier: {m_Id} has invalid Skill Effects {m_ActorDataEffectsId}]");
				result = false;
			}
			if (m_ActorDataExternalBuffsId != null && m_ActorDataExternalBuffs == null)
			{
				ValidationCheckUtils.LogValidationFail($"BattleModifier: {m_Id} has invalid External Buffs {m_ActorDataExternalBuffsId}]");
				result = false;
			}
			return result;
		}
	}
}
