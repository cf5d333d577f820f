/*
 * Parses one CSV text of key,value lines into a table of named float constants and answers lookups
 * by key. The constructor splits the text into lines and splits each line on commas, dropping
 * empty pieces. A line is kept only when it has exactly two pieces, its value parses as a float
 * and its key is new; any other line is logged as an error and skipped. The table is known by the
 * id it was parsed under, and IsKeyEqual and GetKey expose that id as its library element key.
 */
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Game.Constants
{
	public class GameConstantsTable : ILibraryElement<string>
	{
		string m_id;
		Dictionary<string, float> m_keyValueDictionary = new Dictionary<string, float>();

		public GameConstantsTable()
		{ }

		public GameConstantsTable(string parseId, string csvText) : this()
		{
			m_id = parseId;
			string[] lines = StringUtils.SplitLines(csvText);
			int lineCount = lines.Length;
			for (int i = 0; i < lineCount; ++i)
			{
				string line = lines[i];
				// Because RemoveEmptyEntries is set, "speed,,2.5" still yields the two pieces
				// "speed" and "2.5", while "speed,2.5,3" yields three pieces and is rejected.
				string[] keypair = line.Split(StringUtils.COMMA_CHARACTER, System.StringSplitOptions.RemoveEmptyEntries);
				if (keypair.Length != 2)
				{
					Debug.LogErrorFormat("{0} requires key,value pairs to be properly parsed", parseId);
				}
				else
				{
					string key = keypair[0];
					string valueString = keypair[1];

					// The first definition of a key wins, and a later line with the same key is
					// logged and ignored.
					if (m_keyValueDictionary.ContainsKey(key))
					{
						Debug.LogErrorFormat("{0} is already defined", key);
					}
					else
					{
						float value = 0;
						if(ParseInvariantUtils.TryParse(valueString, out value))
						{
							m_keyValueDictionary.Add(key, value);
						}
						else
						{
							Debug.LogErrorFormat("{0} is not a valid float. Key = {1}", valueString, key);
						}
					}

				}
			}
		}

		public bool HasKey(string key)
		{
			return m_keyValueDictionary.ContainsKey(key);
		}

		/// <summary>
		/// A missing key is logged and returns 0, so a caller that may miss should test HasKey
		/// first.
		/// </summary>
		public float GetValue(string key)
		{
			if(m_keyValueDictionary.ContainsKey(key))
			{
				return m_keyValueDictionary[key];
			}
			Debug.LogErrorFormat("{0} is not a valid Key", key);
			return 0;
		}

		public bool IsKeyEqual(string key)
		{
			return m_id == key;
		}

		public string GetKey()
		{
			return m_id;
		}

		/// <summary>
		/// A table counts as valid only when at least one pair was parsed.
		/// </summary>
		public bool Validate()
		{
			return m_keyValueDictionary.Count > 0;
		}
	}
}
