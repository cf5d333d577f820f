/*
 * A glossary screen widget that lists token icons with names and tooltip descriptions, grouped by
 * a colour and a tag for each group. On open it disables interaction on other UI panels and spawns
 * pooled entries for each group. Each group's hand-picked overrides come first, followed by every
 * non-hidden library token that carries the group's tag, and the first entry is then selected. On
 * close it restores interaction; once closing completes, it recycles every spawned entry. A
 * highlight object is reparented under the selected entry while a controller is the active input,
 * and it is hidden otherwise.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Token;
using Assets.Code.Library;
using Assets.Code.UI.Tooltips;
using Assets.Code.Game;
using Assets.Code.UI.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Code.AltarOfHope;
using Assets.Code.Locale;

namespace Assets.Code.UI.Widgets
{
    public class TokenGlossaryWidgetBhv : UiScreenWidgetBhv
    {
        /// <summary>
        /// Local position of the highlight inside a selected entry, applied after reparenting.
        /// </summary>
        [SerializeField] private Vector2 m_anchoredHighlightPos = new Vector2(2.5f, -60f);

        [SerializeField] private GameObject m_highlight;
        [SerializeField] private GameObjectPoolBhv m_tokenObjectPool;
        [SerializeField] private RectTransform m_tokenContainerTransform;
        [SerializeField] private UiScreenBhv m_screenBhv;

        /// <summary>
        /// Entries are spawned in the order of this array, group by group.
        /// </summary>
        [SerializeField] private TokenGlossaryGroup[] m_tokenGlossaryGroups;
        [Serializable] private struct TokenGlossaryGroup
        {
            /// <summary>
            /// A localization key whose string is a hex colour; ColorUtils.HexToColor converts it
            /// into the colour of the entry names.
            /// </summary>
            [SerializeField] public string m_colorId;
            /// <summary>
            /// Explicit entries with their own sprite, added before the group's tag-matched tokens.
            /// </summary>
            [SerializeField] public TokenGlossaryOverride[] m_tokenGlossaryOverrides;
            [SerializeField] public string m_tokenTag;
        }
        [Serializable] public struct TokenGlossaryOverride
        {
            public string m_tokenId;
            public Sprite m_tokenSprite;
        }

        /// <summary>
        /// Every entry spawned during the current opening; the list is emptied when closing
        /// completes.
        /// </summary>
        private List<GameObject> m_tokenObjectsAdded = new List<GameObject>();
        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            //Make sure token info windows cannot be shown behind this screen
            SingletonMonoBehaviour<CommonUiBhv>.Instance.SetCharacterSheetCanvasGroupInteractable(false);
            SingletonMonoBehaviour<CommonUiBhv>.Instance.SetStageCoachCanvasGroupInteractable(false);
            SingletonMonoBehaviour<CommonUiBhv>.Instance.SetPauseMenuCanvasGroupInteractable(false);

            if (GameModeMgr.CurrentMode == GameModeType.ALTAR_OF_HOPE)
            {
                SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.SetMapCanvasGroupInteractable(false);
            }

            foreach (TokenGlossaryGroup tokenGlossaryGroup in m_tokenGlossaryGroups)
            {
                // The lambda captures this iteration's group, so each group filters by its own
                // tag.
                System.Predicate<TokenDefinition> tagUsage = (tokenDefinition) => ListUtils.Contains(tokenDefinition.Tags, tokenGlossaryGroup.m_tokenTag);
                Color tokenColor = ColorUtils.HexToColor(Localization.Instance.GetString(tokenGlossaryGroup.m_colorId));

                foreach (var tokenGlossaryOverride in tokenGlossaryGroup.m_tokenGlossaryOverrides)
                {
                    AddTokenIcon(tokenGlossaryOverride.m_tokenSprite, TokenDescription.GetNameString(tokenGlossaryOverride.m_tokenId), tokenColor, TokenDescription.GetDetailString(tokenGlossaryOverride.m_tokenId));
                }

                // Returns the library tokens whose Tags contain the group's tag.
                var tokenDefinitions = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElements(tagUsage);
                foreach (var tokenDefinition in tokenDefinitions)
                {
                    if (tokenDefinition.IsHidden)
                    {
                        continue;
                    }
                    ResourceToken tokenResource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenDefinition.Id);
                    // Library tokens use the unglyphed name, while overrides use GetNameString.
                    AddTokenIcon(tokenResource.m_TokenSprite,TokenDescription.GetUnglyphedNameString(tokenDefinition), tokenColor, TokenDescription.GetDetailString(tokenDefinition));
                }
            }
            
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
            {
                SingletonMonoBehaviour<CombatUiBhv>.Instance.SetCanvasGroupInteractables(false);

                //Deselecting selected objects so we can later select a new selectable object, inside UiScreenBhv.DoOpeningSequenceFinished
                EventSystem.current.SetSelectedGameObject(null);
            }

            // The first entry added becomes the screen's first selection: the first override of
            // the first group, if that group has one.
            m_screenBhv.SetFirstSelectedObject(m_tokenObjectsAdded[0]);
        }

        private void AddTokenIcon(Sprite tokenIcon, string tokenName, Color tokenNameColor, string tokenDescription)
        {
            // Entries are parented under the pool's own transform; the data context keys supply
            // the icon, the name and the name colour.
            GameObject tokenGameObject = m_tokenObjectPool.Spawn(m_tokenObjectPool.transform);
            DataContextBhv tokenContext = tokenGameObject.GetComponent<DataContextBhv>();
            tokenContext.SetSpriteValue("token_icon", tokenIcon);
            tokenContext.SetStringValue("token_name", tokenName);
            tokenContext.SetColorValue("name_colour", tokenNameColor);

            TextTooltipBhv tooltip = tokenGameObject.GetComponent<TextTooltipBhv>();
            // Deferred through AddPostStartCallback, so Populate runs after the tooltip's own
            // start step.
            tooltip.AddPostStartCallback(() =>
            {
                tooltip.Populate(tokenDescription);
            });

            m_tokenObjectsAdded.Add(tokenGameObject);
        }

        /// <summary>
        /// While the screen is opening, closing or closed, the container's horizontal offset is
        /// pinned to 0; the vertical offset is left as it is.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if(m_screenBhv.ScreenState != UiScreenState.Open)
            {
                Vector2 anchoredPos = m_tokenContainerTransform.anchoredPosition;
                anchoredPos.x = 0;
                m_tokenContainerTransform.anchoredPosition = anchoredPos;
            }
        }

        /// <summary>
        /// Mirrors OnScreenOpenStart, re-enabling the panels that were made non-interactable there.
        /// </summary>
        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();
            SingletonMonoBehaviour<CommonUiBhv>.Instance.SetCharacterSheetCanvasGroupInteractable(true);
            SingletonMonoBehaviour<CommonUiBhv>.Instance.SetStageCoachCanvasGroupInteractable(true);
            SingletonMonoBehaviour<CommonUiBhv>.Instance.SetPauseMenuCanvasGroupInteractable(true);

            if (GameModeMgr.CurrentMode == GameModeType.ALTAR_OF_HOPE)
            {
                SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.SetMapCanvasGroupInteractable(true);
            }

            if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
            {
                if (SingletonMonoBehaviour<CombatUiBhv>.Instance.MoreInfoActive)
                {
                    //In combat, reset the currently selected actor, since focus can be lost when this screen is closed
                    SingletonMonoBehaviour<CombatUiBhv>.Instance.MoreInfoSelectActor();
                }
                else
                {
                    SingletonMonoBehaviour<CombatUiBhv>.Instance.SetCanvasGroupInteractables(true);
                }
            }
        }

        /// <summary>
        /// Recycling happens only after the close finishes, so entries stay visible during the
        /// closing transition.
        /// </summary>
        public override void OnScreenCloseCompleted()
        {
            base.OnScreenCloseCompleted();

            foreach(var tokenObject in m_tokenObjectsAdded)
            {
                m_tokenObjectPool.Recycle(tokenObject);
            }
            m_tokenObjectsAdded.Clear();
        }

        protected override void AddListeners()
        {
            base.AddListeners();
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
        }

        /// <summary>
        /// Only hides the highlight; showing it happens in OnTokenSelected when an entry is
        /// selected with a controller.
        /// </summary>
        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            if(obj.m_inputDevice != InputSystemBhv.InputDevice.CONTROLLER)
            {
                m_highlight.SetActive(false);
            }
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
        }

        /// <summary>
        /// SetSiblingIndex(0) makes the highlight the first child of the entry, so it draws behind
        /// that entry's other children.
        /// </summary>
        public void OnTokenSelected(GameObject parent)
        {
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                m_highlight.SetActive(true);
                m_highlight.transform.SetParent(parent.transform);
                m_highlight.transform.SetSiblingIndex(0);
                m_highlight.GetComponent<RectTransform>().anchoredPosition = m_anchoredHighlightPos;
            }
            else
            {
                m_highlight.SetActive(false);
            }
        }
    }
}
