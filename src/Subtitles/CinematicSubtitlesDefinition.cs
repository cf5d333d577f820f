/*
 * Holds one subtitle cue for a cinematic: a cinematic name, a start time in seconds and a
 * localization key. The constructor passes the CSV text and this instance to CsvUtils.ParseText
 * with the header row skipped, and SubtitlesType is worked out from the key.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

namespace Assets.Code.Subtitles
{
	public class CinematicSubtitlesDefinition : ILibraryElement<string>
	{
		public readonly string m_id;

		//csv fields
		public readonly string m_cinematicName;
		public readonly float m_startTime;
		public readonly string m_locKey;

		//derrived
		public CinematicSubtitlesType SubtitlesType
		{
			get
			{
				// A null or empty key marks a cue that clears the on-screen text instead of
				// showing a new line.
				if (string.IsNullOrEmpty(m_locKey))
				{
					return CinematicSubtitlesType.Clear;
				}
				return CinematicSubtitlesType.Text;
			}
		}

		public CinematicSubtitlesDefinition(string id, string csvText)
		{
			m_id = id;
			const bool skipFirstRow = true;	//row is header names
			CsvUtils.ParseText(csvText, id, this, skipFirstRow);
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
	}

}
