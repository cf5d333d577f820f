/*
 * The two game mode callbacks mirror each other: each bails out unless m_ResetOnExit picks it and
 * the mode's flag bit is in the mask, so for a given setting at most one of them ever resets.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Data.Bhv
{
    /// <summary>
    /// Resets the listed shared parameters either as a game mode in the mask starts or after one
    /// exits, depending on m_ResetOnExit.
    /// </summary>
    public class ResetScriptableValuesOnGameModeChangeBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        [SerializeField]
        [Flag(typeof(GameModeType), true)]
        private int m_ActiveOnModeTypeMask;

        [SerializeField]
        private bool m_ResetOnExit = true;

        [SerializeField]
        private ScriptableParameterBase[] m_ScriptableValues;

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Example of the mask test: a mode flag of 4 against a mask of 5 gives 4, which is
            // non-zero, so the reset runs; against a mask of 3 it gives 0 and is skipped.
            if(m_ResetOnExit || (enteringGameMode.m_flag & m_ActiveOnModeTypeMask) == 0)
            {
                return;
            }
            ResetScriptableValues();
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if(!m_ResetOnExit || (exitingGameMode.m_flag & m_ActiveOnModeTypeMask) == 0)
            {
                return;
            }

            ResetScriptableValues();
        }

        private void ResetScriptableValues()
        {
	        foreach (ScriptableParameterBase scriptableValue in m_ScriptableValues)
            {
                scriptableValue.ResetValue();
            }
        }
    }
}
