/*
 * Positions a marker over the world object held in m_SelectionParameter, and shows it only while
 * that value is set and no screen sits on ScreenStackBhv. Start hides the object and subscribes.
 * After that, each change of the parameter retargets UIFollowWorldTargetBhv, and when the selected
 * region's sub-screen is locked it swaps the selection diamonds for a localized locked tooltip.
 * Leaving the altar game mode hides the marker again.
 */
using Assets.Code.Audio;
using Assets.Code.AltarOfHope;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace Assets.Code.UI.ScriptableParameterUI
{
    /// <summary>
    /// A variation on UIScriptableParameterUIBhv that sets the target of an attached
    /// UIFollowWorldTargetBhv to the GameObject stored in a ScriptableGameObjectParameter.
    /// </summary>
    [RequireComponent(typeof(UIFollowWorldTargetBhv))]
    public class UISelectionByGameObjectParameterBhv : MonoBehaviour, IGameModeExitComplete
    {
        [SerializeField] private ScriptableGameObjectParameter m_SelectionParameter;
        [SerializeField] private List<GameObject> m_selectionDiamondObjects = new List<GameObject>();

        [SerializeField]
        public UnityEvent<ScriptableParameter<GameObject>> m_onSelectCmd;

        [SerializeField] private GameObject m_lockedTooltipObj = null;


        private UIFollowWorldTargetBhv m_FollowWorldTargetBhv = null;

        public void Start()
        {
            // The marker stays hidden until a selection change enables it. The subscription lives
            // on the parameter, so changes still reach this component while its object is
            // inactive.
            gameObject.SetActive(false);
            m_FollowWorldTargetBhv = GetComponent<UIFollowWorldTargetBhv>();
            AddEvents();
        }

        private void OnDestroy()
        {
            RemoveEvents();
        }

        /// <summary>
        /// Subscribe to the relevant callbacks.
        /// </summary>
        private void AddEvents()
        {
            if (m_SelectionParameter != null)
            {
                m_SelectionParameter.AddChangeListener(Handle_SelectionChanged, true);
            }
        }

        /// <summary>
        /// Unsubscribe from the relevant callbacks.
        /// </summary>
        private void RemoveEvents()
        {
            if(m_SelectionParameter != null)
            {
                m_SelectionParameter.RemoveChangeListener(Handle_SelectionChanged);
            }
        }

        private void Handle_SelectionChanged(ScriptableParameter<GameObject> gameObjectParameter)
        {
            // Any screen on the stack counts as modal and hides the marker, even when a value is
            // selected.
            bool inModal = ScreenStackBhv.Instance.GetTopMostScreenInstance() != null;

            bool enabled = gameObjectParameter.value != null && !inModal;


            m_FollowWorldTargetBhv.Target = enabled ? gameObjectParameter.value.transform : null;

            string lockedString = "";
            if (enabled)
            {
                // The selected object must carry AltarRegionTag, whose SubScreenPrefab must have
                // SubScreenElementBhv. The lock state is read from that prefab's component.
                SubScreenElementBhv element = gameObjectParameter.value.GetComponent<AltarRegionTag>().SubScreenPrefab.GetComponent<SubScreenElementBhv>();
                if (!element.IsUnlocked())
                {
                    lockedString = element.GetLockedString();
                    m_lockedTooltipObj.GetComponent<DataContextBhv>().SetStringValue("tooltip_text", Singleton<Localization>.Instance.GetString(lockedString));
                }
            }


            // The diamonds show whenever there is no locked text. This includes when the marker is
            // disabled and when the locked string comes back empty.
            foreach (var diamond in m_selectionDiamondObjects)
            {
                diamond.SetActive(string.IsNullOrEmpty(lockedString));
            }

            bool isLocked = !string.IsNullOrEmpty(lockedString);
            m_lockedTooltipObj.SetActive(isLocked);
            if (isLocked)
            {
                // The mouseover sound plays only for locked regions.
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.Mouseover);
            }
            gameObject.SetActive(enabled);

            // Listeners are invoked on every change, whether or not the marker was enabled.
            m_onSelectCmd?.Invoke(gameObjectParameter);
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.ALTAR_OF_HOPE)
            {
                gameObject.SetActive(false);
            }
        }

    }
}
