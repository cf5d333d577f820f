/*
 * Screen widget that, when its screen starts opening, runs the base open logic and then starts the
 * serialized tooltip test component.
 */
using Assets.Code.UI.Widgets;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class DebugTooltipTestScreenWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField] private TooltipAtlasTestScene m_tooltipTestComponent;


        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();
            m_tooltipTestComponent.OnScenesLoadedStart();
        }

    }
}
