/*
 * A data container of buff definitions parsed from CSV "buffs" rows. Containers can be added
 * together, and they are applied as constant external buffs. When m_InstanceBuffCount is positive,
 * the container can be instanced. An instance fills its buffs lazily on the first GetBuffs call by
 * drawing a seeded random subset of the definition's buffs. Validation rejects buffs tagged "buff"
 * or "debuff" or set to be removed when their condition fails. A second check, run once the
 * actor-data-effects library has loaded, rejects buffs whose effects share this container's id.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Resource;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Buff
{
	public class DataExternalBuffs : DataContainer, ISourceSetable
	{
		public readonly int m_InstanceBuffCount;
		private List<BuffDefinition> m_Buffs;

		public DataExternalBuffs() : base()
		{
			m_Buffs = new List<BuffDefinition>();
		}

		public DataExternalBuffs(string parseId, string csvText) : this()
		{
			CsvUtils.ParseText(csvText, parseId, this, true, (key, cells) =>
			{
				bool foundValueForKey = false;

				if (key == BuffParse.CSV_KEY_BUFFS)
				{
					foundValueForKey = BuffParse.ParseTextIntoBuffs(cells, GetType(), parseId, m_Buffs);
				}

				return foundValueForKey;
			});
		}

		/// <summary>
		/// Appends the other container's buffs, keeping duplicates. The hard cast throws if a
		/// different container type is passed in.
		/// </summary>
		protected override void AddInternal(IAddable addable)
		{
			DataExternalBuffs additiveExternalBuffs = (DataExternalBuffs)addable;
			m_Buffs.AddRange(additiveExternalBuffs.m_Buffs);
		}

		protected override void InitInternal()
		{
		}

		protected override bool ValidateInternal()
		{
			bool isValid = true;

			foreach (BuffDefinition buffDefinition in m_Buffs)
			{
				if (buffDefinition.Tags.Contains("buff") || 
				    buffDefinition.Tags.Contains("debuff"))
				{
					ValidationCheckUtils.LogValidationFail($"External Buff: {m_Id} has buff {buffDefinition.m_Id} or debuff tag and shouldnt because they are external and constant");
					isValid = false;
				}

				if (buffDefinition.m_RemoveIfConditionNotMet)
				{
					ValidationCheckUtils.LogValidationFail($"External Buff: {m_Id} has buff {buffDefinition.m_Id} m_RemoveIfConditionNotMet true and shouldnt because they are external and constant");
					isValid = false;
				}
			}

			return isValid;
		}

		/// <summary>
		/// Called by LibraryDataExternalBuffs only after LibraryActorDataEffects has loaded,
		/// because it reads each buff's ActorDataEffects id.
		/// </summary>
		public bool PostActorDataEffectsLibraryLoadValidate()
		{
			bool isValid = true;

			foreach (BuffDefinition buffDefinition in m_Buffs)
			{
				if (buffDefinition.ActorDataEffects != null && buffDefinition.ActorDataEffects.Id == m_Id)
				{
					ValidationCheckUtils.LogValidationFail($"External Buff: {m_Id} has buff {buffDefinition.m_Id} that has ActorDataEffects with same id as the external buff it is contained in");
					isValid = false;
				}
			}

			return isValid;
		}

		/// <summary>
		/// A count of zero or less means the container is never instanced and GetBuffs returns the
		/// parsed list as is.
		/// </summary>
		protected override bool GetCanInstanceInternal()
		{
			return m_InstanceBuffCount > 0;
		}

		public void SetSource(SourceType sourceType, string sourceId)
		{
			SetSourceType(sourceType);
			foreach (BuffDefinition buffDefinition in m_Buffs)
			{
				if (buffDefinition != null)
				{
					if (buffDefinition.ActorDataEffects != null)
					{
						buffDefinition.ActorDataEffects.SetSource(sourceType, sourceId);
					}

					// This only logs; the source is still set on the effects. It flags buffs
					// carrying RunDataStats whose source type is not persistent on the hero.
					if (buffDefinition.RunDataStats != null && !sourceType.m_IsPersistentOnHero)
					{
						Debug.LogErrorFormat("ExternalBuff: {0} is setting its source to {1} and is invalid because of RunDataStats in buff {2} probably can get rid of the ExternalBuff and hook up RunDataStats directly", m_Id, sourceType.GetName(), buffDefinition.Id);
					}
				}
			}
		}

		public IReadOnlyList<BuffDefinition> GetBuffs()
		{
			// Fills only an instance with an empty list, so a successful draw happens once. If the
			// draw yields nothing, the next call draws again.
			if (GetIsInstance() && m_Buffs.IsEmpty())
			{
				DataExternalBuffs instanceDef = m_InstanceDefinition as DataExternalBuffs;
				m_Buffs.AddRange(instanceDef.GetRandomInstanceBuffs());
			}
			
			return m_Buffs;
		}

		private IReadOnlyList<BuffDefinition> GetRandomInstanceBuffs()
		{
			ProfileSeedInstance profileSeedInstance = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetProfileSeedInstance(m_Id);
			// Reseeding from the profile's generation seed for this id makes the subset depend on
			// that seed, not on earlier draws from the shared BUFF_GENERATION stream.
			RandomContainer.SetSeed(RandomIdentifier.BUFF_GENERATION, profileSeedInstance.GetGenerationSeed());

			// Runs on the definition, so it draws m_InstanceBuffCount buffs from the definition's
			// full list.
			return m_Buffs.GetRandomSubset(RandomIdentifier.BUFF_GENERATION, m_InstanceBuffCount);
		}
	}
}
