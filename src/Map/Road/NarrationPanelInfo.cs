/*
 * Identifies a narration panel by subfolder and event id and builds its addressable prefab path
 * from the constants below. For example, subfolder "Intro", event "e1" and count 2 give
 * "NarrativePanel/Intro/Prefabs/e1_2.prefab". The hash combines both fields through a value tuple,
 * so equal field pairs hash alike.
 */
using System.Text;

namespace Assets.Code.Map.Generation
{
    public class NarrationPanelInfo
    {
        public const string BASE_NARRATIVE_PANEL_FOLDER = "NarrativePanel/";
        public const string BASE_NARRATIVE_PANEL_PREFAB_SUBFOLDER = "/Prefabs/";
        public const string NARRATIVE_PANEL_EXTENSION = ".prefab";

        public readonly string m_subfolder;
        public readonly string m_eventId;

        public NarrationPanelInfo(string subfolder, string eventId)
        {
            m_subfolder = subfolder;
            m_eventId = eventId;
        }

        public string GetNarrationPanelAddressablePath(int count)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(BASE_NARRATIVE_PANEL_FOLDER);
            builder.Append(m_subfolder);
            builder.Append(BASE_NARRATIVE_PANEL_PREFAB_SUBFOLDER);
            builder.Append(m_eventId);
            builder.Append("_");
            builder.Append(count);
            builder.Append(NARRATIVE_PANEL_EXTENSION);
            return builder.ToString();
        }

        public override int GetHashCode()
        {
            return (m_subfolder, m_eventId).GetHashCode();
        }
    }
}
