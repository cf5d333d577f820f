/*
 * Public hooks that forward the current game mode to the transition singleton.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Audio.Sfx
{
    public class TransitionSfxBhv : MonoBehaviour
    {
        public void PlayGameModeEnter()
        {
            GameModeType modeType = GameModeMgr.CurrentMode;
            TransitionSfxSingletonBhv.Instance.PlayGameModeChange(modeType);
        }

        /// <summary>
        /// This method is identical to PlayGameModeEnter. Whether the enter or the exit sound plays
        /// depends only on GameModeMgr's state at call time.
        /// </summary>
        public void PlayGameModeExit()
        {
            GameModeType modeType = GameModeMgr.CurrentMode;
            TransitionSfxSingletonBhv.Instance.PlayGameModeChange(modeType);
        }
    }
}
