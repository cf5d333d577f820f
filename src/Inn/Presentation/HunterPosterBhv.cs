/*
 * Controls the inn poster that opens the hunter hire screen. Hovering or navigation selection
 * plays its timeline forward with a sound, and leaving, deselecting or cancelling plays it in
 * reverse. Click or submit starts the screen coroutine with a confirm sound. On game mode entry,
 * the poster is shown only in the inn, and only when the inn returns at least one hire actor guid.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Audio;
using Assets.Code.UI.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.Inn.Presentation
{
    public class HunterPosterBhv : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IGameModeEnterStart, ISubmitHandler, ISelectHandler, IDeselectHandler, ICancelHandler
    {
        [SerializeField] PlayableDirector m_posterDirector = null;
        [SerializeField] GameObject m_posterGameObject = null;
        [SerializeField] Selectable m_selectable = null;

        public void OnPointerEnter(PointerEventData eventData)
        {
            m_posterDirector.Play();
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.Mouseover);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            PlayableDirectorUtil.PlayReverse(m_posterDirector);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            ShowScreen();
        }

        void ShowScreen()
        {
            // The coroutine runs on this component, so deactivating the poster through Hide or a
            // game mode change stops it, as Unity does for coroutines on inactive objects.
            StartCoroutine(SingletonMonoBehaviour <CommonUiBhv>.Instance.ShowHunterHireScreen());
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            m_posterGameObject.SetActive(false);
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if(enteringGameMode == GameModeType.INN)
            {
                // The component's own object and the separate poster object are always toggled
                // together, here and in Hide.
                bool hasHiredHunters = SingletonMonoBehaviour<InnBhv>.Instance.GetHireActorGuids().Count > 0;
                gameObject.SetActive(hasHiredHunters);
                m_posterGameObject.SetActive(hasHiredHunters);
            }
            else
            {
                gameObject.SetActive(false);
                m_posterGameObject.SetActive(false);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            ShowScreen();
        }

        public void OnSelect(BaseEventData eventData)
        {
            m_posterDirector.Play();
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.Mouseover);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            PlayableDirectorUtil.PlayReverse(m_posterDirector);
        }

        public void OnCancel(BaseEventData eventData)
        {
            PlayableDirectorUtil.PlayReverse(m_posterDirector);
        }

        /// <summary>
        /// Only toggles the Selectable's interactable flag; the pointer and navigation handlers in
        /// this class do not read it.
        /// </summary>
        public void SetInteractable(bool isInteractable)
        {
            m_selectable.interactable = isInteractable;
        }
    }
}
