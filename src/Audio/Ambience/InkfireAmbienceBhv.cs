/*
 * Keeps the global audio parameter inkfire_ambience at 1 while RoadMaterialUtils reports being on
 * an inkfire tile and at 0 otherwise, only during DRIVING mode. Entering DRIVING subscribes to
 * road-material change events and sets the current value, so the parameter doesn't wait for the
 * first change. Each change event recomputes the value. Leaving DRIVING unsubscribes and forces
 * the parameter to 0.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public class InkfireAmbienceBhv : 
        MonoBehaviour,
        IGameModeEnterStart,
        IGameModeExitComplete
    {
        #region Constants
        
        public const string GlobalParamName = "inkfire_ambience";
        
        #endregion

        #region Methods

        private void AddListeners()
        {
            EventManager.AddListener<EventRoadMaterialChanged>(HandleEventRoadMaterialChanged, priority: -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventRoadMaterialChanged>(HandleEventRoadMaterialChanged);
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.DRIVING)
            {
                AddListeners();
                SetInkfireValue(ParamValue);
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING)
            {
                RemoveListeners();
                // Forced to 0 so the inkfire ambience does not carry into later modes.
                SetInkfireValue(0f);
            }
        }

        private float ParamValue
        {
            get
            {
                // Binary: there is no partial value between 0 and 1.
                return RoadMaterialUtils.InInkfireTile ? 1f : 0f;
            }
        }
        
        /// <summary>
        /// Builds the single-entry array that TrySetGlobalParams takes.
        /// </summary>
        private static KeyValuePair<string, float>[] MakeParam(float inkfireValue)
        {
            return new KeyValuePair<string, float>[]
            {
                new (GlobalParamName, inkfireValue)
            };
        }

        private void HandleEventRoadMaterialChanged(EventRoadMaterialChanged evt)
        {
            SetInkfireValue(ParamValue);
        }

        private void SetInkfireValue(float inkfireValue)
        {
            KeyValuePair<string, float>[] param = MakeParam(inkfireValue);
            if (!SingletonMonoBehaviour<AudioMgr>.Instance.TrySetGlobalParams(param))
            {
                // string.Join prints each KeyValuePair as "[key, value]", for example
                // "[inkfire_ambience, 1]".
                RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't set inkfire global param \"{string.Join(",", param)}\" to {inkfireValue}.", gameObject);
            }
        }
        
        #endregion
    }
}
