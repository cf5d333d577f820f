/*
 * Token tooltip whose text comes from one of three sources: a list of token instances grouped into
 * stacks, a single token id, or a token id's linked description. Each Populate variant stores the
 * result and passes it to the canvas. Hover starts only when the resulting text is non-empty.
 */
using Assets.Code.Token;
using Assets.Code.UI.Canvases;
using Assets.Code.Utils;
using System.Collections.Generic;
using System.Text;

namespace Assets.Code.UI.Tooltips
{
    public class TokenTooltipBhv : TooltipUiBhv
    {
        /// <summary>
        /// Each stack adds one description line. An empty list yields an empty string, which then
        /// blocks hover.
        /// </summary>
        public static string MakeTooltip(IReadOnlyList<TokenInstance> tokenInsts)
        {
            // Collect the token's instances by types
            List<KeyValuePair<TokenInstance, int>> stacks = TokenIconBhv.ConvertInstancesToStacks(tokenInsts);

            // Build the description
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<TokenInstance, int> stack in stacks)
            {
                // Newlines go only between entries, so two stacks give "descA", a line break and
                // "descB", with nothing trailing.
                if (builder.Length > 0)
                {
                    builder.AppendLine();
                }
                TokenInstance tokenInst = stack.Key;
                int count = stack.Value;
                // The stack count is passed so a description can reflect how many instances are
                // grouped together.
                string desc = TokenDescription.GetDescription(tokenInst, count);
                builder.Append(desc);
            }

            // Done
            return builder.ToString();
        }

        public void Populate(IReadOnlyList<TokenInstance> tokenInsts)
        {
            // Build the description
            m_text = MakeTooltip(tokenInsts);

            // Update the tooltip
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
        }

        public void Populate(string tokenId)
        {
            m_text = TokenDescription.GetDescription(tokenId);
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
        }

        public void PopulateLinked(string tokenId)
        {
            m_text = TokenDescription.GetLinkedDescription(tokenId);
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
        }

        public override void OnHoverStarted()
        {
            if (!string.IsNullOrEmpty(m_text))
            {
                base.OnHoverStarted();
            }
        }

        private string m_text;
    }
}
