/*
 * Turns a CSV row of run value transaction ids into library definitions, each wrapped in a
 * SourceDefinition tagged with the caller's source, and appends them to the caller's list.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Run
{
	public static class RunValueTransactionParse
	{
		public const string CSV_KEY_RUN_VALUE_TRANSACTIONS = "run_value_transactions";

		public static bool ParseTextIntoSourceRunValueTransactions(
			string[] cells,
			Type type,
			SourceType sourceType,
			string sourceId,
			List<SourceDefinition<RunValueTransactionDefinition>> destinationSourceRunValueTransactions
		)
		{
			bool parsed = false;
			// Cell 0 is skipped: for cells [k, a, b], only a and b are looked up.
			for (int i = 1; i < cells.Length; ++i)
			{
				string runValueTransactionId = cells[i];
				RunValueTransactionDefinition runValueTransactionDefinition =
					SingletonMonoBehaviour<Library<string, RunValueTransactionDefinition>>.Instance.GetLibraryElement(runValueTransactionId);
				if (runValueTransactionDefinition != null)
				{
					SourceDefinition<RunValueTransactionDefinition> sourceRunValueTransactionDefinition =
						new SourceDefinition<RunValueTransactionDefinition>(runValueTransactionDefinition);
					sourceRunValueTransactionDefinition.SetSource(sourceType, sourceId);

					destinationSourceRunValueTransactions.Add(sourceRunValueTransactionDefinition);
					parsed = true;
				}
				else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
				{
					// An unknown id is logged unless validation skipping is enabled, and the loop
					// moves on to the next cell.
					ValidationCheckUtils.LogValidationFail(
						$"{type.Name}: {sourceId} has missing run value transaction with id: {runValueTransactionId}"
					);
				}
			}

			// True if at least one id resolved; a row with only unknown ids, or only cell 0, adds
			// nothing and returns false.
			return parsed;
		}
	}
}
