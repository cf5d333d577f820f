/*
 * Describes which actors a trigger hits and which effects it applies, built from one CSV entry.
 * The constructor wraps each parsed effect in a SourceDefinition, SetSource later stamps them all
 * with the same source, and Validate logs any missing or inconsistent settings.
 */
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Actor
{
	/// <summary>
	/// Defines when and on which Actors to trigger Effects for on Actor events.
	/// Restricted on which ActorEffectTypes it's used on.
	/// </summary>
	public class ActorEffectTriggerDefinition : ILibraryElement<string>, ISourceSetable
	{
		public readonly string m_Id;
		public readonly ActorDataEffectType m_ActorEffectType;
		public readonly ActorEffectTriggerSourceType m_ActorEffectTriggerSourceType;
		public readonly ActorEffectTriggerTargetType m_ActorEffectTriggerTargetType;
		public readonly int m_NeighborBackCount;
		public readonly int m_NeighborFrontCount;
		public readonly bool m_IncludeSourceActor;
		public readonly int m_ActorCount;
		/// <summary>
		/// Each effect is wrapped, so the trigger can carry its own source information into every
		/// effect it applies.
		/// </summary>
		private readonly List<SourceDefinition<EffectDefinition>> m_SourceEffects;
		public readonly int m_ApplyLimit;
		public readonly bool m_ApplyTargetToSource;

		public ActorEffectTriggerDefinition()
		{
			m_SourceEffects = new List<SourceDefinition<EffectDefinition>>();
		}

		/// <summary>
		/// Only the "effects" key is handled here. Returning false for any other key leaves that
		/// key to CsvUtils.ParseText.
		/// </summary>
		public ActorEffectTriggerDefinition(string id, string csvText) : this()
		{
			this.m_Id = id;

			CsvUtils.ParseText(csvText, m_Id, this, true,
				(key, cells) =>
				{
					bool keyProcessed = false;
					if (key == "effects")
					{
						List<EffectDefinition> effects = new List<EffectDefinition>();
						keyProcessed = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, effects);
						// Effects are added only when the whole cell parsed, so a partly bad list
						// adds none of them.
						if (keyProcessed)
						{
							foreach (EffectDefinition effect in effects)
							{
								m_SourceEffects.Add(new SourceDefinition<EffectDefinition>(effect));
							}
						}
					}
					return keyProcessed;
				});
		}

		public void Init()
		{

		}

		public bool IsKeyEqual(string key)
		{
			return m_Id == key;
		}

		public string GetKey()
		{
			return m_Id;
		}

		/// <summary>
		/// Logs every problem found instead of stopping at the first. A NEIGHBOR target with both
		/// neighbor counts at zero is reported through Debug.LogErrorFormat, not
		/// ValidationCheckUtils.
		/// </summary>
		public bool Validate()
		{
			bool isValid = true;

			// Check for undefined enums
			if (m_ActorEffectType == null)
			{
				ValidationCheckUtils.LogValidationFail($"{nameof(ActorEffectTriggerDefinition)}: [{m_Id}] has no {nameof(m_ActorEffectType)} defined");
			}

			if (m_ActorEffectTriggerTargetType != null)
			{
				// If the target requires an ActorEffectTriggerSourceType, check if it's been set
				if (m_ActorEffectTriggerTargetType.m_RequiresActorEffectTriggerSourceType)
				{
					if (m_ActorEffectTriggerSourceType == null)
					{
						ValidationCheckUtils.LogValidationFail($"{nameof(ActorEffectTriggerDefinition)}: [{m_Id}] has no {nameof(m_ActorEffectTriggerSourceType)} but {nameof(m_ActorEffectTriggerTargetType)} requires one");
					}
				}

				// Check sub types
				if (m_ActorEffectTriggerTargetType == ActorEffectTriggerTargetType.NEIGHBOR)
				{
					// A neighbor trigger that reaches zero actors behind and zero in front would
					// select no one.
					if (m_NeighborBackCount == 0 && m_NeighborFrontCount == 0)
					{
						Debug.LogErrorFormat($"{nameof(ActorEffectTriggerDefinition)}: [{m_Id}] has no {nameof(m_NeighborBackCount)} or {nameof(m_NeighborFrontCount)}");
					}
				}
			}
			else
			{
				ValidationCheckUtils.LogValidationFail($"{nameof(ActorEffectTriggerDefinition)}: [{m_Id}] has no {nameof(m_ActorEffectTriggerTargetType)} defined");
			}

			// Count
			if (m_ActorCount == 0)
			{
				ValidationCheckUtils.LogValidationFail($"{nameof(ActorEffectTriggerDefinition)}: [{m_Id}] has no {nameof(m_ActorCount)} defined");
			}

			return isValid;
		}

		/// <summary>
		/// Gives every wrapped effect the same source type and id.
		/// </summary>
		public void SetSource(SourceType sourceType, string sourceId)
		{
			foreach (SourceDefinition<EffectDefinition> sourceEffectDefinition in m_SourceEffects)
			{
				sourceEffectDefinition.SetSource(sourceType, sourceId);
			}
		}

		public IReadOnlyList<SourceDefinition<EffectDefinition>> SourceEffects
		{
			get
			{
				return m_SourceEffects;
			}
		}
	}
}
