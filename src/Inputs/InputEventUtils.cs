using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.Inputs
{
    public static class InputEventUtils
    {
        // Generates and sends a PointerClickEvent to the specified button
        public static void ExecuteButtonClick(Button button, PointerEventData.InputButton inputButton = PointerEventData.InputButton.Left)
        {
            // Uses EventSystem.current, so one must exist in the scene or the event data has none.
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.button = inputButton;
            // Calls only OnPointerClick; no pointer down or up event goes out first.
            button.OnPointerClick(data);
        }
        // Generates and sends a PointerClickEvent to the button the specified gameObject is
        public static void ExecuteButtonClick(GameObject go, PointerEventData.InputButton inputButton = PointerEventData.InputButton.Left)
        {
            // Only the Button on this object counts; children and parents are not searched.
            Button button = go.GetComponent<Button>();
            if (button == null)
            {
                Debug.LogError("ExecuteButtonClick() expected gameobject \"" + go.name + "\" to have Button component.");
                return;
            }

            ExecuteButtonClick(button, inputButton);
        }
    }
}
