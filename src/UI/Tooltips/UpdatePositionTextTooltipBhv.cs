/*
 * Text tooltip that recomputes its position every frame while enabled.
 */
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
    public class UpdatePositionTextTooltipBhv : TextTooltipBhv {
        protected override void Update()
        {
            if (IsEnabled)
            {
                UpdateDisplayPosition();
            }
        }
    }
}
