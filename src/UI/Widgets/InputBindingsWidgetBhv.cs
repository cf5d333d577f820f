/*
 * Builds the key-binding list inside the options menu from the input system's active bindings,
 * filtered by a whitelist set in the inspector. Opening the keybinding container notifies the
 * options menu, recycles all pooled rows and headers and repopulates, so each opening reflects the
 * current bindings; closing only notifies. Rows are kept by action id, with Move and Steering
 * split into two rows each under suffixed keys. RefreshLabel, ResetAllBindings and HasInput all
 * work from that dictionary. Disabling the object closes an open container, so the options menu is
 * told.
 */
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    public class InputBindingsWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField] private OptionsMenuUiBhv m_optionsMenu;
        /// <summary>
        /// Compared against lowercased action ids, so entries must be written in lowercase to
        /// match.
        /// </summary>
        [SerializeField] private List<string> m_validControlsList = new List<string>();
        [SerializeField] private ScrollRect m_scrollRect;
        [SerializeField] private CommonLogic.Pooling.GameObjectPoolBhv m_inputActionPoolBhv;
        [SerializeField] private CommonLogic.Pooling.GameObjectPoolBhv m_headerPoolBhv;
        [SerializeField] private GameObject m_keybindingContainer;
        [SerializeField] private Transform m_contentContainer;
        /// <summary>
        /// One row per key: the plain action id, or the id plus a suffix for Move (forward, stop)
        /// and Steering (left, right).
        /// </summary>
        private Dictionary<string, GameObject> m_inputsAdded = new Dictionary<string, GameObject>();
        private List<GameObject> m_headersAdded = new List<GameObject>();
        /// <summary>
        /// Localized map name of the last header spawned; reset to empty on recycle so the first
        /// listed action always gets a header.
        /// </summary>
        private string m_lastMapNameLoc = string.Empty;
        private IReadOnlyList<InputActionDisplayInfo> m_displayInfos;
        /// <summary>
        /// Set and read only through SetIsBinding and IsBinding; nothing in this class acts on it.
        /// </summary>
        private bool m_isBinding;

        protected override void Awake()
        {
            base.Awake();
        }

        private void OnDisable()
        {
            // Closing the container here keeps it and the options menu in step when the object is
            // disabled while the container is open.
            if (m_keybindingContainer.activeSelf)
            {
                ToggleKeybindingContainer();
            }
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();
        }

        private void Populate()
        {
            m_displayInfos = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetActiveBindingsList();

            for (int i = 0; i < m_displayInfos.Count; i++)
            {
                InputActionDisplayInfo info = m_displayInfos[i];
                // Order follows the input system's list; actions missing from the whitelist are
                // skipped entirely and get no header.
                if (m_validControlsList.Contains(info.ActionId.ToLowerInvariant()))
                {
                    AddInputAction(info);
                }

            }
        }

        private void RecycleAllEntries()
        {
            m_lastMapNameLoc = string.Empty;
            for (int i = 0; i < m_headersAdded.Count; i++)
            {
                m_headerPoolBhv.Recycle(m_headersAdded[i]);
            }
            m_headersAdded.Clear();

            foreach (GameObject gameObject in m_inputsAdded.Values)
            {
                m_inputActionPoolBhv.Recycle(gameObject);
            }
            m_inputsAdded.Clear();
        }

        private void AddInputAction(InputActionDisplayInfo displayInfo)
        {
            string mapNameLoc = Singleton<Localization>.Instance.GetString(displayInfo.MapNameLocKey);
            GameObject newEntry;

            // A header is spawned whenever the map name differs from the previous added action's,
            // so grouping works on consecutive runs only: a map that reappears after another map
            // gets a second header.
            if (m_lastMapNameLoc != mapNameLoc)
            {
                m_lastMapNameLoc = mapNameLoc;
                newEntry = m_headerPoolBhv.Spawn(m_contentContainer);
                newEntry.GetComponent<DataContextBhv>().SetStringValue("header_label", mapNameLoc);
                m_headersAdded.Add(newEntry);
            }

            // Move and Steering each get two rows, for example under the keys Moveforward and
            // Movestop, each initialised with its part name; other actions get one row with an
            // empty part.
            if (displayInfo.ActionId == "Move")
            {
                GameObject spawnedInputActionBtn = m_inputActionPoolBhv.Spawn(m_contentContainer);
                // Dictionary.Add throws on a duplicate key, so each action id may appear only once
                // in the active bindings list.
                m_inputsAdded.Add(displayInfo.ActionId + "forward", spawnedInputActionBtn);
                spawnedInputActionBtn.GetComponent<RebindInputActionBhv>().Init(displayInfo, "forward");
                
                spawnedInputActionBtn = m_inputActionPoolBhv.Spawn(m_contentContainer);
                m_inputsAdded.Add(displayInfo.ActionId + "stop", spawnedInputActionBtn);
                spawnedInputActionBtn.GetComponent<RebindInputActionBhv>().Init(displayInfo, "stop");
            }
            else if(displayInfo.ActionId == "Steering")
            {
                GameObject spawnedInputActionBtn = m_inputActionPoolBhv.Spawn(m_contentContainer);
                m_inputsAdded.Add(displayInfo.ActionId + "left", spawnedInputActionBtn);
                spawnedInputActionBtn.GetComponent<RebindInputActionBhv>().Init(displayInfo, "left");
                
                spawnedInputActionBtn = m_inputActionPoolBhv.Spawn(m_contentContainer);
                m_inputsAdded.Add(displayInfo.ActionId + "right", spawnedInputActionBtn);
                spawnedInputActionBtn.GetComponent<RebindInputActionBhv>().Init(displayInfo, "right");
            }
            else
            {
                newEntry = m_inputActionPoolBhv.Spawn(m_contentContainer);
                m_inputsAdded.Add(displayInfo.ActionId, newEntry);
                newEntry.GetComponent<RebindInputActionBhv>().Init(displayInfo, "");
            }
        }

        public void ToggleKeybindingContainer()
        {
            // The active state is flipped first and then read back, so the open or close handler
            // matches the new state.
            m_keybindingContainer.SetActive(!m_keybindingContainer.activeSelf);
            if(m_keybindingContainer.activeSelf)
            {
                OnKeybindingContainerOpen();
            }
            else
            {
                OnKeybindingContainerClose();
            }
        }

        public void OnKeybindingContainerClose()
        {
            m_optionsMenu.OnKeybindingContainerClose();
        }

        public void OnKeybindingContainerOpen()
        {
            m_optionsMenu.OnKeybindingContainerOpen();
            // Rows are recycled before repopulating, so a reopened container does not stack
            // entries and the Add calls never meet existing keys.
            RecycleAllEntries();
            Populate();
        }

        // Getter and Setter for Binding Bool
        public bool IsBinding()
        {
            return m_isBinding;
        }
        public void SetIsBinding(bool isBinding)
        {
            m_isBinding = isBinding;
        }

        // Method for resetting all bindings
        public void ResetAllBindings()
        {
            foreach (var input in m_inputsAdded.Values)
            {
                // Every row is reset, which covers both parts of Move and Steering.
                input.GetComponent<RebindInputActionBhv>().ResetBinding();
            }
        }

        /// <summary>
        /// Maps an action id to its row keys the same way AddInputAction built them; a missing row
        /// is skipped because TryGetValue leaves the out value null.
        /// </summary>
        public void RefreshLabel(string actionId)
        {
            // Check for special cases
            if(actionId == "Steering")
            {
                GameObject actionObject;
                m_inputsAdded.TryGetValue(actionId + "left", out actionObject);
                if (actionObject != null)
                {
                    actionObject.GetComponent<RebindInputActionBhv>().RefreshLabels();
                }

                m_inputsAdded.TryGetValue(actionId + "right", out actionObject);
                if (actionObject != null)
                {
                    actionObject.GetComponent<RebindInputActionBhv>().RefreshLabels();
                }
            }
            else if(actionId == "Move")
            {
                GameObject actionObject;
                m_inputsAdded.TryGetValue(actionId + "forward", out actionObject);
                if( actionObject != null)
                {
                    actionObject.GetComponent<RebindInputActionBhv>().RefreshLabels();
                }

                m_inputsAdded.TryGetValue(actionId + "stop", out actionObject);
                if (actionObject != null)
                {
                    actionObject.GetComponent<RebindInputActionBhv>().RefreshLabels();
                }
            }
            else
            {
                GameObject actionObject;
                m_inputsAdded.TryGetValue(actionId, out actionObject);
                if (actionObject != null)
                {
                    actionObject.GetComponent<RebindInputActionBhv>().RefreshLabels();
                }
            }        
        }

        public bool HasInput(string actionId)
        {
            // Checks the exact key, so for Move or Steering only the suffixed keys match:
            // HasInput("Move") is false, while HasInput("Moveforward") is true once the list is
            // populated.
            return m_inputsAdded.ContainsKey(actionId);
        }
    }
}
