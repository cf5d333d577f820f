/*
 * A boss modifier loaded from CSV: a base chance, the actor tags it applies to, and bounds on the
 * typical-biome count. RollBossModifier uses these to filter and weight modifiers. Init builds a
 * DataContainer holding the actor data effects and external buffs, each resolved by id with a
 * fallback to the modifier's id. BossDefinition.Init later sets the source of that container's
 * children. Validate reports explicit ids that failed to resolve.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Boss
{
	public class BossModifierDefinition : SerializedLibraryElement<BossModifierDefinition>
	{
		public readonly float m_Chance;
		public IReadOnlyList<string> ActorDataTags
		{
			get { return m_ActorDataTags; }
		}
		private List<string> m_ActorDataTags;
		/// <summary>
		/// A value of zero or less means no bound on that side; see RollBossModifier.
		/// </summary>
		public readonly int m_NumberOfTypicalBiomesMin;
		public readonly int m_NumberOfTypicalBiomesMax;

		public DataContainer ActorData
		{
			get { return m_ActorData; }
		}

		public DataExternalBuffs DataExternalBuffs
		{
			get { return m_DataExternalBuffs; }
		}

		public ActorDataEffects ActorDataEffects
		{
			get { return m_ActorDataEffects; }
		}

		private DataContainer m_ActorData;

		private readonly string m_ActorDataEffectsId;
		private ActorDataEffects m_ActorDataEffects;

		private readonly string m_DataExternalBuffsId;
		private DataExternalBuffs m_DataExternalBuffs;

		public BossModifierDefinition(string id, string csvText) : base(id)
		{
			m_ActorDataTags = new List<string>();
			CsvUtils.ParseText(csvText, m_Id, this, true, null);
		}

		/// <summary>
		/// Must run before BossDefinition.Init reads ActorData. Either part may be missing, so the
		/// container can end up with one child or none.
		/// </summary>
		public void Init()
		{
			m_ActorData = new DataContainer();

#pragma warning disable CS0618 // Type or member is obsolete
			m_ActorDataEffects = LibraryActorDataEffects.Instance.GetLibraryElement(m_ActorDataEffectsId ?? m_Id);
#pragma warning restore CS0618 // Type or member is obsolete
			if (m_ActorDataEffects != null)
			{
				m_ActorData.AddChild(m_ActorDataEffects);
			}
			
			m_DataExternalBuffs = LibraryDataExternalBuffs.Instance.GetLibraryElement(m_DataExternalBuffsId ?? m_Id);
			if (m_DataExternalBuffs != null)
			{
				m_ActorData.AddChild(m_DataExternalBuffs);
			}
		}

		/// <summary>
		/// A null class is never valid. Otherwise the modifier is valid when ContainsAny finds any
		/// of the class's potential tags among the modifier's tags.
		/// </summary>
		public bool GetIsValidForActorClass(ActorDataClass actorDataClass)
		{
			bool isValid = false;
			if (actorDataClass != null)
			{
				isValid = m_ActorDataTags.ContainsAny(actorDataClass.GetPotentialTags());
			}
			return isValid;
		}

		/// <summary>
		/// A missing part reached through the fallback id is not an error; only an explicitly named
		/// id that failed to resolve fails validation.
		/// </summary>
		public override bool Validate()
		{
			bool isValid = true;

			if (m_ActorDataEffectsId != null && m_ActorDataEffects == null)
			{
				ValidationCheckUtils.LogValidationFail($"Boss Modifier: {m_Id} has invalid Actor Data Effects {m_ActorDataEffectsId}]");
				isValid = false;
			}

			if (m_DataExternalBuffsId != null && m_DataExternalBuffs == null)
			{
				ValidationCheckUtils.LogValidationFail($"Boss Modifier: {m_Id} has invalid External Buffs {m_DataExternalBuffsId}]");
				isValid = false;
			}

			return isValid;
		}
	}
}
