using Assets.Code.Inputs;
using Assets.Code.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    /// <summary>
    /// While enabled, a navigation input made with nothing (or nothing navigable) selected selects
    /// this object's Selectable.
    /// </summary>
    [RequireComponent(typeof(Selectable))]
    public class SelectOnEmptyNavigationBhv : MonoBehaviour
    {
        private const string INPUT_NAVIGATE = "SelectOnEmpty";

        private IEnumerator Start()
        {
            while (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance())
            {
                yield return null;
            }
            InputSystemBhv.AddListener(INPUT_NAVIGATE, HandleNavigateEvent);
        }

        private void OnDestroy()
        {
            InputSystemBhv.RemoveListener(INPUT_NAVIGATE, HandleNavigateEvent);
        }

        private void HandleNavigateEvent(string actionName, InputActionDelegateValues values)
        {
            if (!enabled || !values.m_performed || !gameObject.activeInHierarchy || !EventSystem.current.sendNavigationEvents)
            {
                return;
            }
            GameObject currentSelection = EventSystem.current.currentSelectedGameObject;
            if (currentSelection == null || !currentSelection.activeInHierarchy
                || !currentSelection.TryGetComponent(out Selectable selectable) || selectable.navigation.mode == Navigation.Mode.None)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }
    }
}
