/*
 * Holds the CSV keys for buff lists and turns a row's cells into buff definitions looked up in
 * LibraryBuff.
 */
using System;
using System.Collections.Generic;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Buff
{
	public static class BuffParse
	{
		public const string CSV_KEY_BUFFS = "buffs";
		public const string CSV_KEY_PERFORMER_BUFFS = "performer_buffs";
		public const string CSV_KEY_TARGET_BUFFS = "target_buffs";
		public const string CSV_KEY_CONSUME_BUFFS = "consume_buffs";

		/// <summary>
		/// Reads cells from index 1 onward, so the first cell is never looked up. Unknown ids are
		/// skipped, and logged unless the skip-validation pref is set. Returns true if at least one
		/// buff resolved, so a row of only unknown ids reports its key as not found.
		/// </summary>
		public static bool ParseTextIntoBuffs(string[] cells, Type type, string id, List<BuffDefinition> destinationBuffs)
		{
			bool foundValueForKey = false;
			for (int i = 1; i < cells.Length; i++)
			{
				string buffBaseInstanceId = cells[i];
#pragma warning disable CS0618 // Type or member is obsolete
				BuffDefinition buffDefinition = LibraryBuff.Instance.GetLibraryElement(buffBaseInstanceId);
#pragma warning restore CS0618 // Type or member is obsolete
				if (buffDefinition != null)
				{
					destinationBuffs.Add(buffDefinition);
					foundValueForKey = true;
				}
				else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
				{
					ValidationCheckUtils.LogValidationFail($"{type.Name}: {id} has missing buff with id: {buffBaseInstanceId}");
				}
			}
			return foundValueForKey;
		}
	}
}
