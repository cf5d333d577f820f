/*
 * Represents one narration entry whose fields are filled from CSV text by CsvUtils.ParseText,
 * which receives this object. The constructor then derives the subtitle key base, the guarantee
 * enum and the occurrence infos from the raw parsed fields. The event reference is built lazily on
 * first EventRef access. Selection code filters entries through IsValidWithTags and reads per-type
 * limits through FindOccurrenceInfo.
 */
using Assets.Code.Library;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using System;
using System.Collections.Generic;

namespace Assets.Code.Audio.Narration
{
	public class NarrationEntryDefinition : ILibraryElement<string>
	{
		/// <summary>
		/// Applies when parsing leaves the time limit unset, giving 180 seconds.
		/// </summary>
		private const int DEFAULT_TIME_LIMIT_SECONDS = 180;

		public readonly string m_id;
		public readonly float m_chance = 1f; // By default all are guaranteed to at least be considered for narration.
		public readonly int m_timeLimitSeconds = DEFAULT_TIME_LIMIT_SECONDS;
		public readonly NarrationType m_type;
		public readonly int m_numberOfPanels;
		private string m_audioEventId;
		private EventReference m_eventRef;
		private string m_subtitlesLocKeyBase;
		private readonly string m_guaranteeType;
		private GuaranteeType m_guaranteeTypeEnum;
		public readonly NarrationOccurrenceInfo[] m_occurrenceInfos;
		/// <summary>
		/// Parallel to m_maxOccurrences: the constructor reads both at the same index, so the
		/// counts list needs at least as many items as this one or indexing throws.
		/// </summary>
		private readonly List<string> m_occurrenceTypes;
		private readonly List<int> m_maxOccurrences;
		public readonly IReadOnlyList<string> m_allTags;
		public readonly IReadOnlyList<string> m_anyTags;
		public readonly IReadOnlyList<string> m_avoidTags;

		public EventReference EventRef
		{
			get
			{
				// NOTE: This one has to be lazy initialized because the
				// "EventReference.IsNull" can't be called as part of our const-time CSV parsing step.
				if (m_eventRef.IsNull)
				{
					// While the built reference stays null, each later access tries again and logs
					// the warning again.
					m_eventRef = AudioEventUtils.MakeEventReference(m_audioEventId);
					if (m_eventRef.IsNull)
					{
						RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
							"Couldn't cache EventReference for " +
							$"\"{m_id}\" NarrationEntryDefinition audio event \"{m_audioEventId}\".");
					}
				}

				return m_eventRef;
			}
		}

		public string SubtitlesLocKeyBase
		{
			get { return m_subtitlesLocKeyBase; }
		}

		public GuaranteeType GuaranteeType
		{
			get
			{
				return m_guaranteeTypeEnum;
			}
		}

		public NarrationEntryDefinition(string id, string csvText)
		{
			m_id = id;
			// Created before parsing so ParseText can append into them.
			m_occurrenceTypes = new List<string>();
			m_maxOccurrences = new List<int>();

			CsvUtils.ParseText(csvText, id, this);

			// An empty event id returns early, leaving the subtitle key base null, the guarantee
			// enum at its default value and m_occurrenceInfos null.
			if (string.IsNullOrEmpty(m_audioEventId))
			{
				UnityEngine.Debug.LogError($"Missing m_audioEventId for NarrationEntryDefinition \"{m_id}\".");
				return;
			}

			m_subtitlesLocKeyBase = NarrationUtils.GetSubtitlesLocKeyBase(m_audioEventId);

			// An empty value, or an unrecognized one (which logs a warning), leaves the enum at
			// its default value.
			if (!string.IsNullOrEmpty(m_guaranteeType))
			{
				if (m_guaranteeType == "none")
				{
					m_guaranteeTypeEnum = GuaranteeType.None;
				}
				else if (m_guaranteeType == "always")
				{
					m_guaranteeTypeEnum = GuaranteeType.Always;
				}
				else if (m_guaranteeType == "profile_first")
				{
					m_guaranteeTypeEnum = GuaranteeType.ProfileFirst;
				}
				else
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
						$"Unrecognized narration entry GuaranteeType \"{m_guaranteeType}\".");
				}
			}

			if (!ListUtils.IsNullOrEmpty(m_occurrenceTypes))
			{
				m_occurrenceInfos = new NarrationOccurrenceInfo[m_occurrenceTypes.Count];
				for (int i = 0; i < m_occurrenceTypes.Count; i++)
				{
					string occurrenceType = m_occurrenceTypes[i];
					int maxOccurrences = m_maxOccurrences[i];
					NarrationOccurrenceInfo info = NarrationOccurrenceInfo.TryCreate(occurrenceType, maxOccurrences);
					// A failed item leaves a null slot at index i instead of shrinking the array,
					// so the array length still equals the number of parsed types;
					// FindOccurrenceInfo skips these nulls.
					if (info == null)
					{
						RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
							$"Couldn't create NarrationOccurrenceInfo from type \"{occurrenceType}\".");
						continue;
					}

					m_occurrenceInfos[i] = info;
				}
			}
		}

		public string GetKey()
		{
			return m_id;
		}

		public bool IsKeyEqual(string key)
		{
			return m_id == key;
		}

		public bool Validate()
		{
			return true;
		}

		public NarrationOccurrenceInfo FindOccurrenceInfo(NarrationOccurrenceType occurrenceType)
		{
			if (ArrayUtils.IsNullOrEmpty(m_occurrenceInfos))
			{
				return null;
			}

			// Returns the first non-null info with the requested type, or null when none matches.
			NarrationOccurrenceInfo foundInfo = Array.Find(m_occurrenceInfos, info => info != null && info.m_occurrenceType == occurrenceType);
			return foundInfo;
		}

		/// <summary>
		/// Each non-empty list must pass its own test. For example, with two all-tags, the helper
		/// must report 2 matches; with any-tags it must report at least 1; with avoid-tags it must
		/// report 0. One failed test makes the result false.
		/// </summary>
		public bool IsValidWithTags(IReadOnlyList<string> attemptedTags)
		{
			bool isValid = true;

			// All, any, and avoid tags are applied only if lists are non-empty.
			if (!ListUtils.IsNullOrEmpty(m_allTags))
			{
				int numberOfMatchingTags = NarrationUtils.GetNumberOfMatchingTags(m_allTags, attemptedTags);
				isValid &= numberOfMatchingTags == m_allTags.Count;
			}
			if (!ListUtils.IsNullOrEmpty(m_anyTags))
			{
				int numberOfMatchingTags = NarrationUtils.GetNumberOfMatchingTags(m_anyTags, attemptedTags);
				isValid &= numberOfMatchingTags > 0;
			}
			if (!ListUtils.IsNullOrEmpty(m_avoidTags))
			{
				int numberOfMatchingTags = NarrationUtils.GetNumberOfMatchingTags(m_avoidTags, attemptedTags);
				isValid &= numberOfMatchingTags == 0;
			}

			return isValid;
		}
	}
}
