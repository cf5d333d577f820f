/*
 * Turns each road-material change event into the FMOD global parameter "driving_surface", set to
 * the material's numeric id through AudioMgr.TrySetGlobalParams. Listener lifetime is tied to
 * Start and OnDestroy.
 */
using Assets.Code.Events;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Utils;
using RedExternal;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

    public class RoadMaterialSfxBhv : MonoBehaviour {
        private void Start() {
            AddListeners();
        }

        private void OnDestroy() {
            RemoveListeners();
        }

        private void AddListeners() {
            EventManager.AddListener<EventRoadMaterialChanged>(HandleEventRoadMaterialChanged);
        }

        private void RemoveListeners() {
            EventManager.RemoveListener<EventRoadMaterialChanged>(HandleEventRoadMaterialChanged);
        }

        private void HandleEventRoadMaterialChanged(EventRoadMaterialChanged evt) {
            // A null material in the event falls back to STONE, so a change to no material still
            // sets the parameter, to STONE's id.
            RoadMaterialType type = RoadMaterialType.STONE;
            if (evt.m_type != null) {
                type = evt.m_type;
            }
            SetRoadMaterialGlobalParam(type.m_materialId);
        }

        /// <summary>
        /// The id is passed as the float value of a single-pair array. Success is logged as well as
        /// failure, so each change appears in the audio log either way.
        /// </summary>
        private void SetRoadMaterialGlobalParam(int materialId) {
            var pairs = new[] { new KeyValuePair<string, float>("driving_surface", materialId) };
            bool result = AudioMgr.Instance.TrySetGlobalParams(pairs);
            if (!result) {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't set driving_surface global param (pairs: {string.Join(",", pairs)}.", gameObject);
            }
            else {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Set road material SFX param to {materialId}.", gameObject);
            }
        }
    }

}
