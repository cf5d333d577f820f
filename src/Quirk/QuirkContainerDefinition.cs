/*
 * Holds quirk rules read from CSV: per-tag generation targets, per-tag maximums, quirk ids
 * guaranteed up to a generation count, and quirks barred from random pools. QuirkContainer reads
 * these through read-only views, and Validate checks the keys against the quirk library.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Quirk {
    public class QuirkContainerDefinition : ILibraryElement<string> {
		public readonly string m_Id;

		/// <summary>
		/// Tag to the count GenerateInitialQuirks tops up to.
		/// </summary>
		private Dictionary<string, int> m_TagGenerations;
		public IReadOnlyDictionary<string, int> TagGenerations {
			get {
				return m_TagGenerations;
			}
		}

		/// <summary>
		/// Tag to the most instances kept after each count change.
		/// </summary>
		private Dictionary<string, int> m_TagLimits;
		public IReadOnlyDictionary<string, int> TagLimits {
			get {
				return m_TagLimits;
			}
		}

		/// <summary>
		/// Quirk id to the highest generation count that still guarantees it.
		/// </summary>
		private Dictionary<string, int> m_IdGuaranteeGenerationLimits;
		public IReadOnlyDictionary<string, int> IdGuaranteeGenerationLimits {
			get {
				return m_IdGuaranteeGenerationLimits;
			}
		}
		
		/// <summary>
		/// Definitions GetQuirksBag never offers.
		/// </summary>
		private List<QuirkDefinition> m_InvalidQuirks;
		public IReadOnlyList<QuirkDefinition> InvalidQuirks {
			get {
				return m_InvalidQuirks;
			}
		}

		public QuirkContainerDefinition() {
			m_TagGenerations = new Dictionary<string, int>();
			m_TagLimits = new Dictionary<string, int>();
			m_IdGuaranteeGenerationLimits = new Dictionary<string, int>();
			m_InvalidQuirks = new List<QuirkDefinition>();
		}

		/// <summary>
		/// Only invalid_quirks is handled here. The callback returns false for other keys, and
		/// CsvUtils.ParseText also gets this instance.
		/// </summary>
		public QuirkContainerDefinition(string id, string csvText) : this() {
			m_Id = id;
			CsvUtils.ParseText(csvText, id, this, true, (string key, string[] cells) => {
				bool returnIsValid = false;
				if (key == "invalid_quirks") {
					returnIsValid = QuirkParse.ParseTextIntoQuirks(cells, GetType(), id, m_InvalidQuirks);
				}
				return returnIsValid;
			});
		}

		public void Init() {
			//nothing really
		}

		public bool IsKeyEqual(string key) {
			return m_Id == key;
		}

		public string GetKey() {
			return m_Id;
		}

		/// <summary>
		/// Every entry is checked so that all failures are logged; the local function writes to the
		/// shared returnIsValid.
		/// </summary>
		public bool Validate() {
			bool returnIsValid = true;

			IReadOnlyList<string> quirkTags = LibraryQuirk.LibraryQuirkInstance.AllTags;
			void ValidateTagDictionary(Dictionary<string, int> dictionary) {
				foreach (KeyValuePair<string, int> dictionaryElement in dictionary) {
					if (!ListUtils.Contains(quirkTags, dictionaryElement.Key)) {
						ValidationCheckUtils.LogValidationFail($"{nameof(QuirkContainerDefinition)}:{m_Id} has invalid tag {dictionaryElement.Key}");
						returnIsValid = false;
					}
				}
			}
			ValidateTagDictionary(m_TagGenerations);
			ValidateTagDictionary(m_TagLimits);

			foreach (string id in m_IdGuaranteeGenerationLimits.Keys) {
				if (!LibraryQuirk.LibraryQuirkInstance.GetHasLibraryKey(id)) {
					ValidationCheckUtils.LogValidationFail($"{nameof(QuirkContainerDefinition)}:{m_Id} has invalid {nameof(m_IdGuaranteeGenerationLimits)} {id}");
					returnIsValid = false;
				}
			}

			return returnIsValid;
		}
	}
}
