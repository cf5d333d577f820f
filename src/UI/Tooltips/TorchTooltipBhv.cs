/*
 * Torch tooltip whose text is the localized name of the current torch fill band, followed by a
 * description of every torch level the run's torch manager defines. Populate builds that text and
 * hands it to the canvas panel. Hover is ignored until Populate has produced non-empty text.
 */
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Torch;
using Assets.Code.UI.Canvases;
using Assets.Code.Utils;
using System.Text;

namespace Assets.Code.UI.Tooltips
{
    public class TorchTooltipBhv : TooltipUiBhv {
        private string m_text;

        /// <summary>
        /// Takes a fraction from 0 to 1, and each band's lower bound is exclusive. For example, 0.6
        /// gives torch_state_name_75, exactly 0.75 also gives _75, and 0 or any negative value
        /// gives _0.
        /// </summary>
        public static string GetTorchStateLocKey(float percent)
        {
            if (percent > 0.75f)
            {
                return "torch_state_name_100";
            }
            else if (percent > 0.50f)
            {
                return "torch_state_name_75";
            }
            else if (percent > 0.25f)
            {
                return "torch_state_name_50";
            }
            else if (percent > 0.00f)
            {
                return "torch_state_name_25";
            }
            else
            {
                return "torch_state_name_0";
            }
        }

        /// <summary>
        /// Same bands on a 0 to 100 scale. For example, 50 fails the &gt; 50 test and returns
        /// torch_state_name_50.
        /// </summary>
        public static string GetTorchStateLocKey(int percent) {
            if (percent > 75)
            {
                return "torch_state_name_100";
            }
            else if (percent > 50)
            {
                return "torch_state_name_75";
            }
            else if (percent > 25)
            {
                return "torch_state_name_50";
            }
            else if (percent > 0)
            {
                return "torch_state_name_25";
            }
            else
            {
                return "torch_state_name_0";
            }
        }

        /// <summary>
        /// Two blank-line-separated blocks follow the name, giving "name\nA" + blank line + "B".
        /// With zero levels the result is the name alone.
        /// </summary>
        public static string MakeTooltip(float torchPercent) {
            string torchLocKey = GetTorchStateLocKey(torchPercent);

            string torchString = Singleton<Localization>.Instance.GetString(torchLocKey, true);

            TorchManager torchManager = SingletonMonoBehaviour<RunBhv>.Instance.TorchManager;
            StringBuilder torchLevels = new StringBuilder();
            for(int i = 0; i < torchManager.GetTorchLevelCount(); i++)
            {
                if (torchLevels.Length > 0)
                {
                    torchLevels.AppendLine();
                    torchLevels.AppendLine();
                }

                TorchLevelDefinition def = torchManager.GetTorchLevelDefinition(i);
                string levelText = TorchDescription.GetDescription(def);
                torchLevels.Append(levelText);
            }

            string text = torchString;
            if (torchLevels.Length > 0)
            {
                text += "\n" + torchLevels.ToString();
            }
            return text;
        }

        /// <summary>
        /// The text is cached so that OnHoverStarted can check whether anything was populated.
        /// </summary>
        public void Populate(float torchPercent) {
            m_text = MakeTooltip(torchPercent);
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
        }

        public override void OnHoverStarted() {
            if (!string.IsNullOrEmpty(m_text))
            {
                base.OnHoverStarted();
            }
        }
    }
}
