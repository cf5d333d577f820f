/*
 * Plays a route sound when the coach enters a route trigger, choosing a combat or a no-combat
 * sound from the route type and the run's current values. The route type comes from the
 * RouteDefinition looked up by the id of the RoadEventBhv on the same object. When combat is
 * expected, a flag makes the next exit from driving mode play an extra combat transition sound;
 * OnGameModeExitStart consumes that flag and clears it. Safe routes play nothing. A missing
 * component, definition, route type or sound reference is logged as an error and stops the method.
 */
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    public class TriggerRouteAudioBhv : TriggerPresentationBhv, IGameModeExitStart
    {
        [SerializeField] [Tooltip("Played when the route activates and does not lead to combat.")]
        private EventReference m_noCombatEventRef;

        [SerializeField] [Tooltip("Played when the route activates and DOES lead to combat.")]
        private EventReference m_combatEventRef;

        [SerializeField] [Tooltip("" +
            "Whether the extra SFX added on top of the screen wipe SFX should NOT play (intended for some barricades " +
            "like in the valley since it's built into the collision sound).")]
        private bool m_disableCombatTransitionSfx;

        /// <summary>
        /// Set during Execute and read once in OnGameModeExitStart, which clears it on any game
        /// mode exit, whether from driving or not.
        /// </summary>
        private bool m_shouldTriggerCombatTransitionSfx;


        /// <summary>
        /// Handles combat transition SFX.
        /// </summary>
        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING && m_shouldTriggerCombatTransitionSfx)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.RouteCombatTransitionEventRef);
            }

            // Cleared for every exiting mode, so the flag cannot carry over to a later driving
            // exit.
            m_shouldTriggerCombatTransitionSfx = false;
        }

        public override bool IsExecutionBlocking() => false;

        public override void Execute(Collider other)
        {
            base.Execute(other);

            // Find the responding road event.
            if (!TryGetComponent(out RoadEventBhv roadEvent))
            {
                Debug.LogError(StringUtils.Concat("Missing RoadEventBhv on ", gameObject.name, " TriggerRouteAudioBhv."),
                    gameObject);
                return;
            }

            string roadEventId = roadEvent.RoadEventId;

            RouteDefinition currentRoadEvent =
                SingletonMonoBehaviour<Library.Library<string, RouteDefinition>>.Instance.GetLibraryElement(roadEventId);

            if (currentRoadEvent == null)
            {
                Debug.LogError(StringUtils.Concat("Missing \"", roadEventId, "\" RouteDefinition road event on ",
                    gameObject.name, " TriggerRouteAudioBhv."), gameObject);
                return;
            }

            // Decide on what SFX should be played.
            RouteType routeType = currentRoadEvent.m_RouteType;
            RunValues nodeAttributes = SingletonMonoBehaviour<RunBhv>.Instance.RunValues;

            bool isEnteringCombat = false;

            if (routeType == RouteType.SAFE)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Ignoring route trigger audio for safe route.", gameObject);

                return;
            }

            if (routeType == RouteType.ROUGH_PATCH)
            {
                // A rough patch leads to combat only when the wheels value rounds to 0. For
                // example, 0.4 rounds to 0 and counts as combat, while 1.0 does not.
                isEnteringCombat =
                    nodeAttributes.GetValue(RunValueType.STAGE_COACH_WHEELS).RoundToInt() == 0;
            }
            else if (routeType == RouteType.HAZARD)
            {
                // In the same way, a hazard leads to combat only when the armor value rounds to 0.
                isEnteringCombat =
                    nodeAttributes.GetValue(RunValueType.STAGE_COACH_ARMOR).RoundToInt() == 0;
            }
            else if (routeType == RouteType.COMBAT)
            {
                isEnteringCombat = true;
            }
            else if (routeType == RouteType.OBLIVION_TEAR)
            {
                isEnteringCombat = false;
            }
            else
            {
                Debug.LogError($"Missing \"{routeType}\" route type trigger audio.", gameObject);
                return;
            }

            EventReference routeSfxRef = m_noCombatEventRef;

            if (isEnteringCombat)
            {
                routeSfxRef = m_combatEventRef;
                // The flag is only set on the combat path and is not reset on the no-combat path,
                // so a no-combat trigger leaves an earlier pending flag in place until the next
                // mode exit.
                m_shouldTriggerCombatTransitionSfx = !m_disableCombatTransitionSfx;
            }

            // Ensure a deterministic way to know what SFX we played and why if we didn't.
            if (routeSfxRef.IsNull)
            {
                // An unset reference for the chosen branch is logged with the route type and the
                // combat decision. Any transition flag set above stays pending.
                Debug.LogError($"No route SFX for {routeType} {gameObject.name} TriggerRouteAudioBhv " +
                    $"(is entering combat: {isEnteringCombat}).", gameObject);

                return;
            }

            // Played at this trigger's transform, whereas the transition sound is played without a
            // transform.
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(routeSfxRef, transform);
        }
    }
}
