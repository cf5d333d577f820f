/*
 * Resolves the quirk ids in a CSV row into definitions from the quirk library. Cell 0 holds the
 * row key and is skipped. Each id found is appended in order, and a missing id is logged unless
 * validation is skipped. Returns true when at least one quirk was added.
 */
using System;
using System.Collections.Generic;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Quirk
{
	public static class QuirkParse
	{
		public const string CSV_KEY_QUIRKS = "quirks";
		public const string CSV_KEY_INVALID_QUIRKS = "invalid_quirks";

		public static bool ParseTextIntoQuirks(string[] cells, Type type, string id, List<QuirkDefinition> destinationQuirks)
		{
			bool needsPostProcess = false;

			for (int i = 1; i < cells.Length; i++)
			{
				string quirkId = cells[i];
				QuirkDefinition quirkDef = SingletonMonoBehaviour<Library.Library<string, QuirkDefinition>>.Instance.GetLibraryElement(quirkId);
				if (quirkDef != null)
				{
					destinationQuirks.Add(quirkDef);
					needsPostProcess = true;
				}
				else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
				{
					// A missing id is left out of the destination list either way; the editor pref
					// only suppresses the log.
					ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing quirk with id: {2}", type, id, quirkId));
				}
			}
			return needsPostProcess;
		}
	}
}
