/*
 * Queues a narration when the trigger executes, unless the global narration check for the selected
 * disable type turns narration off. Before queueing it builds a tag list from the configured tags.
 * When the disable type asks for them, it adds the active biome's lowercased name and the intro
 * valley barricade count tag.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Audio.Narration;
using Assets.Code.Game;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Queues a narration event.
    /// </summary>
    public class TriggerNarrationBhv : TriggerPresentationBhv
    {
        [SerializeField]
        private SelectionNarrationType m_narrationType;

        [SerializeField]
        private string[] m_narrationTags;

        [SerializeField] [Tooltip("(optional) The disable logic to use for this narration trigger.")]
        private SelectionDisableNarrationType m_disableType;


        public override bool IsExecutionBlocking() => false;

        public override void Execute(Collider collider)
        {
            base.Execute(collider);

            DisableNarrationType disableType = m_disableType.GetSelection();

            // The base Execute has already run at this point, so the presentation work still
            // happens when narration is globally disabled.
            if (!NarrationUtils.IsNarrationGlobalEnabled(disableType))
            {
                return;
            }

            if (m_narrationType != null)
            {
                // A new list is built on each execution, so the appended biome and barricade tags
                // never end up in the serialized tag array.
                List<string> narrationTags = new List<string>();

                if (!m_narrationTags.IsNullOrEmpty())
                {
                    narrationTags.AddRange(m_narrationTags);
                }

                BiomeType currentBiome = RunBhv.ActiveBiome;

                if (disableType.m_requiresBiomeTypeTag)
                {
                    narrationTags.Add(currentBiome.GetName().ToLowerInvariant());
                }

                // The barricade count tag is only added inside the intro valley biome; in other
                // biomes this flag has no effect.
                if (disableType.m_requiresCompletedIntroValleyBarricadeCount && currentBiome == BiomeType.VALLEY_INTRO)
                {
                    narrationTags.Add(NarrationUtils.GetCompletedValleyIntroBarricadeCountTag());
                }

                SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(m_narrationType, narrationTags);
            }
        }
    }
}
