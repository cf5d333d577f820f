/*
 * Writes float data-context values to the sibling Slider's value; values of any other type are
 * ignored and the slider stays where it was.
 */
using Assets.Code.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.DataContext
{
    [SelectionBase]
    [RequireComponent(typeof(Slider))]
    [AddComponentMenu("TalbeVik/UI/UiDisplaySliderBhv")]

    public class UiDisplaySliderBhv : UiDisplayDataContextElement
    {
        [SerializeField]
        private bool  m_ShowEmptyIfUnset;

        private Slider m_Slider;

        protected override void Start()
        {
            // Cached before base.Start, which pushes the current value through OnChange.
            m_Slider = GetComponent<Slider>();
            base.Start();
        }

        protected override void OnChange( IReadDataContextValue value )
        {
            if (value.CurrentDataType == DataContextValue.DataType.Float)
            {
                m_Slider.value = value.FloatValue;
            }
        }
    }
}
