/*
 * Sends skybox signals when driving mode starts after progress has already been made in a biome,
 * so the sky matches that progress. On entering DRIVING with a started run, valley biomes check
 * whether a hero select node has run in the biome's START section. The mountain body checks
 * whether a LANDMARK_TREES_SPARSE node has run. When a check passes, the matching named signal is
 * sent. SkyboxUtils holds those checks and reads RunBhv.Instance directly, so callers need a run
 * object to exist.
 */
using Assets.Code.Game;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.Map.Behaviors;
using Assets.Code.Map.Generation;

namespace Assets.Code.Map.Support
{
    public class SkyboxSupportBhv : MonoBehaviour, IGameModeEnterStart
    {
        /// <summary>
        /// isLoad is not consulted, so the checks run both on a fresh entry and on a load.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.DRIVING)
            {
                // HasInstance(false) guards the Instance accesses below and inside SkyboxUtils
                // when no run object exists.
                if (SingletonMonoBehaviour<RunBhv>.HasInstance(false))
                {
                    if (SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
                    {
                        // VALLEY_INTRO shares the valley check, but
                        // HaveWeExecutedTheHeroSelectNode also requires the START subtype.
                        if (RunBhv.ActiveBiome == BiomeType.VALLEY || RunBhv.ActiveBiome == BiomeType.VALLEY_INTRO)
                        {
                            EvaluateHeroSelectNode();
                        } else if (RunBhv.ActiveBiome == BiomeType.MOUNTAIN_BODY)
                        {
                            EvaluateMountainInkfireTransition();
                        }
                    }
                }
            }
        }

        private void EvaluateHeroSelectNode()
        {
            if (SkyboxUtils.HaveWeExecutedTheHeroSelectNode()) {
                Debug.Log("Sending the Skybox Signal because we are in the valley after the Hero Select node", this);
                SkyboxSignalUtil.SendSkyboxSignal("ValleyHeroSelectOutro");
            }
        }

        private void EvaluateMountainInkfireTransition()
        {
            if (SkyboxUtils.HaveWeExecutedMountainInkfireTransition())
            {
                Debug.Log("Sending the Skybox Signal because we are in the mountain body after the rock wall landmark", this);
                SkyboxSignalUtil.SendSkyboxSignal("MountainBodyInkfireTransition");
            }
        }
    }

    public static class SkyboxUtils
    {
        public static bool HaveWeExecutedTheHeroSelectNode()
        {
            // IsRunStarted is checked again so that the helper returns false for an unstarted run
            // when it is called from elsewhere.
            if (SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
            {
                // Make sure we're in the beginning of the valley
                if (RunBhv.ActiveBiome.m_SubType == BiomeSubType.START)
                {
                    // Have we already left the hero select node?
                    if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetNodeTypeExecutedCountForBiome(NodeType.HERO_SELECT) > 0)
                    {
                        // Any count above zero qualifies, so several executed hero select nodes
                        // give the same result as one.
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool HaveWeExecutedMountainInkfireTransition()
        {
            if (SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
            {
                // Make sure we're in the mountain body
                if (RunBhv.ActiveBiome == BiomeType.MOUNTAIN_BODY)
                {
                    // Have we already left the rock wall landmark node?
                    if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetNodeTypeExecutedCountForBiome(NodeType.LANDMARK_TREES_SPARSE) > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
