/*
 * Debug row for one affinity connection. Populate lists the class ids of the connection's actors
 * and shows its current leaning in an input field. Finishing an edit applies the difference from
 * the last valid value as a leaning change with a debug source. The select and deselect callbacks
 * track whether the field is being typed in.
 */
using Assets.Code.Affinity;
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

using System;

using TMPro;
using UnityEngine;

namespace Assets.Code.UI
{
	public class DebugActorEditorAffinityInputBhv : MonoBehaviour
	{
		//Fields
		[SerializeField] private TextMeshProUGUI m_classLabel;
		[SerializeField] private TMP_InputField m_inputField;

		private AffinityConnection m_connection;
		private String m_lastValidValue;
		private Boolean m_inputting;

		//Properties
		public Boolean IsInputting { get { return m_inputting; } }

		//Methods
		public void Populate(AffinityConnection connection)
		{
			m_connection = connection;

			// Actors missing from the library are skipped, and names are joined by newlines with
			// none before the first.
			String classList = "";
			foreach (UInt32 actorGuid in connection.ActorGuids)
			{
				IReadOnlyActorInstance actorInstance = LibraryActors.LibraryActorsInstance.GetReadOnlyLibraryElement(actorGuid);
				if (actorInstance == null) { continue; }

				if (!StringUtils.IsNullOrEmpty(classList))
				{
					classList += "\n";
				}

				classList += actorInstance.ActorDataId;
			}

			m_classLabel.text = classList;
			m_inputField.text = connection.GetLeaning().ToString();
			// Kept so that empty or unparsable input can be restored, and so the change can be
			// computed as a difference.
			m_lastValidValue = m_inputField.text;
		}
		
		public void OnAffinityInputSelect()
		{
			m_inputting = true;
		}

		public void OnAffinityInputDeselect()
		{
			m_inputting = false;
		}

		public void OnAffinityInputEndEdit(String value)
		{
			m_inputting = false;

			if (String.IsNullOrEmpty(m_inputField.text))
			{
				m_inputField.text = m_lastValidValue;
				return;
			}

			Int32 newLeaning;
			if (ParseInvariantUtils.TryParse(value, out newLeaning))
			{
				// ChangeLeaning takes a difference, not an absolute value: with a last valid value
				// of 5 and a typed value of 8, it applies +3.
				Int32 pastLeaning = ParseInvariantUtils.ParseInteger(m_lastValidValue);
				if(pastLeaning != newLeaning)
				{
					m_lastValidValue = value;
					m_connection.ChangeLeaning(newLeaning - pastLeaning, null, SourceType.DEBUG);
				}
			}
			else
			{
                m_inputField.text = m_lastValidValue;
			}
		}
	}
}
