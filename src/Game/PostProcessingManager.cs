/*
 * Gathers, per camera, the post-processing volume components that a list of effect changes
 * targets, so they can be switched while that camera renders and restored later. Entering a game
 * mode whose flag is in the serialized mask caches every Volume in the scene. Initialize then
 * records the matching components and their original active flags, and SetEffects and
 * RevertEffects flip those flags. Leaving such a mode restores the recorded flags through
 * ResetEffects. Callers reach the class through the static Instance set in Awake.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Rules;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Game
{
    public class PostProcessingManager : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        /// <summary>
        /// Assigned in Awake, so it is null until this component has woken, and it holds the most
        /// recently woken one if several exist.
        /// </summary>
        public static PostProcessingManager Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Bit mask of game mode flags that trigger a volume refresh on entry and a restore on
        /// exit, by default only combat; a mode matches when its flag shares a bit with the mask,
        /// e.g. flag 0b0100 and mask 0b0110 give 0b0100, which is nonzero.
        /// </summary>
        [SerializeField][Flag(typeof(GameModeType), true)]
        private int m_RefreshOnModeTypeMask = GameModeType.COMBAT.m_flag;

        private readonly Dictionary<UnityEngine.Camera, Dictionary<Type, List<VolumeComponent>>> m_Changes = new Dictionary<UnityEngine.Camera, Dictionary<Type, List<VolumeComponent>>>();
        private          Volume[]                                                    m_Volumes;
        /// <summary>
        /// The active flag each component had when first collected, shared across all cameras, so a
        /// component collected for two cameras keeps the value from its first collection until
        /// ResetEffects removes it.
        /// </summary>
        private readonly Dictionary<VolumeComponent, bool>                           m_OriginalActive = new Dictionary<VolumeComponent, bool>();

        private void Awake()
        {
            Instance = this;
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if ((enteringGameMode.m_flag & m_RefreshOnModeTypeMask) != 0)
            {
                FindVolumes();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if ((exitingGameMode.m_flag & m_RefreshOnModeTypeMask) != 0)
            {
                RestoreAllVolumeChanges();
            }
        }

        private void FindVolumes()
        {
            // Passing true includes volumes on inactive GameObjects; the array is a snapshot, so
            // volumes created later are missed until the next matching mode entry.
            m_Volumes = FindObjectsOfType<Volume>(true);
        }

        private void RestoreAllVolumeChanges()
        {
            // Camera keys are never removed, so this walks every camera ever initialized;
            // ResetEffects edits only the inner lists, not m_Changes itself, so enumerating its
            // keys here stays valid.
            foreach (UnityEngine.Camera camera in m_Changes.Keys)
            {
                ResetEffects(camera);
            }
        }

        /// <summary>
        /// Needs m_Volumes, which only FindVolumes fills, and needs the camera to carry
        /// UniversalAdditionalCameraData; calling it again for the same camera appends the
        /// components again rather than replacing them.
        /// </summary>
        public void Initialize(UnityEngine.Camera postProcessingCamera, List<PostProcessingChange> changes)
        {
            UniversalAdditionalCameraData cameraData = postProcessingCamera.GetComponent<UniversalAdditionalCameraData>();
            // Only volumes whose layer is in the camera's volume mask are used, e.g. a volume on
            // layer 8 tests bit 1 << 8 = 256 of the mask.
            foreach (Volume volume in m_Volumes)
            {
                // Tests the volume's layer against the camera's volume mask.
                if (((int)cameraData.volumeLayerMask & (1 << volume.gameObject.layer)) != 0) // is layer in volume mask
                {
                    VolumeProfile sharedProfile = volume.sharedProfile;
                    if (sharedProfile != null)
                    {
                        for (int i = 0; i < changes.Count; i++)
                        {
                            Type type = GetTypeFromEffect(changes[i].Effect);
                            // Presence is checked on the shared profile, but the component that
                            // gets recorded and later switched is taken from volume.profile.
                            if (sharedProfile.Has(type))
                            {
                                if (!m_Changes.ContainsKey(postProcessingCamera))
                                {
                                    m_Changes.Add(postProcessingCamera, new Dictionary<Type, List<VolumeComponent>>());
                                }
                                Dictionary<Type, List<VolumeComponent>> components = m_Changes[postProcessingCamera];
                                if (!components.ContainsKey(type))
                                {
                                    components.Add(type, new List<VolumeComponent>());
                                }

                                volume.profile.TryGet(type, out VolumeComponent volumeComponent);
                                // Only the first sighting records the flag, so running Initialize
                                // again after SetEffects has changed it leaves the stored value as
                                // it was.
                                if (!m_OriginalActive.ContainsKey(volumeComponent))
                                {
                                    m_OriginalActive.Add(volumeComponent, volumeComponent.active);
                                }
                                m_Changes[postProcessingCamera][type].Add(volumeComponent);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets every component collected for each change's effect to change.Active; each change's
        /// type must already be registered for this camera by Initialize, or the dictionary
        /// indexers throw KeyNotFoundException.
        /// </summary>
        public void SetEffects(UnityEngine.Camera postProcessingCamera, List<PostProcessingChange> changes)
        {
            Dictionary<Type, List<VolumeComponent>> components = m_Changes[postProcessingCamera];
            for (int i = 0; i < changes.Count; i++)
            {
                PostProcessingChange change = changes[i];
                Type type = GetTypeFromEffect(change.Effect);
                List<VolumeComponent> volumeComponents = components[type];
                for (int j = 0; j < volumeComponents.Count; j++)
                {
                    volumeComponents[j].active = change.Active;
                }
            }
        }

        /// <summary>
        /// Sets the same components to the opposite of change.Active rather than to the flag stored
        /// in m_OriginalActive, e.g. a change with Active false turns them back on.
        /// </summary>
        public void RevertEffects(UnityEngine.Camera postProcessingCamera, List<PostProcessingChange> changes)
        {
            Dictionary<Type, List<VolumeComponent>> components = m_Changes[postProcessingCamera];
            for (int i = 0; i < changes.Count; i++)
            {
                PostProcessingChange change = changes[i];
                Type type = GetTypeFromEffect(change.Effect);
                List<VolumeComponent> volumeComponents = components[type];
                for (int j = 0; j < volumeComponents.Count; j++)
                {
                    volumeComponents[j].active = !change.Active;
                }
            }
        }


        /// <summary>
        /// Restores each stored flag to its state when collected and then empties the lists, so later SetEffects calls find
        /// nothing until Initialize runs again. The camera keys and type keys stay in the
        /// dictionaries.
        /// </summary>
        private void ResetEffects(UnityEngine.Camera postProcessingCamera)
        {
            foreach (List<VolumeComponent> volumeComponents in m_Changes[postProcessingCamera].Values)
            {
                foreach (VolumeComponent volumeComponent in volumeComponents)
                {
                    // A component listed under several cameras or types is restored only once,
                    // because the first restore removes its entry.
                    if (m_OriginalActive.TryGetValue(volumeComponent, out bool originalActive))
                    {
                        volumeComponent.active = originalActive;
                        m_OriginalActive.Remove(volumeComponent);
                    }
                }
                volumeComponents.Clear();
            }
        }

        /// <summary>
        /// Any effect value not listed throws ArgumentOutOfRangeException, which then escapes
        /// Initialize, SetEffects or RevertEffects.
        /// </summary>
        private static Type GetTypeFromEffect(PostProcessingEffect effect)
        {
            switch(effect)
            {
                case PostProcessingEffect.Bloom:
                    return typeof(Bloom);
                case PostProcessingEffect.ChannelMixer:
                    return typeof(ChannelMixer);
                case PostProcessingEffect.ChromaticAberration:
                    return typeof(ChromaticAberration);
                case PostProcessingEffect.ColorAdjustments:
                    return typeof(ColorAdjustments);
                case PostProcessingEffect.ColorCurves:
                    return typeof(ColorCurves);
                case PostProcessingEffect.ColorLookup:
                    return typeof(ColorLookup);
                case PostProcessingEffect.DepthOfField:
                    return typeof(DepthOfField);
                case PostProcessingEffect.FilmGrain:
                    return typeof(FilmGrain);
                case PostProcessingEffect.LensDistortion:
                    return typeof(LensDistortion);
                case PostProcessingEffect.LiftGammaGain:
                    return typeof(LiftGammaGain);
                case PostProcessingEffect.MotionBlur:
                    return typeof(MotionBlur);
                case PostProcessingEffect.PaniniProjection:
                    return typeof(PaniniProjection);
                case PostProcessingEffect.ShadowsMidtonesHighlights:
                    return typeof(ShadowsMidtonesHighlights);
                case PostProcessingEffect.SplitToning:
                    return typeof(SplitToning);
                case PostProcessingEffect.Tonemapping:
                    return typeof(Tonemapping);
                case PostProcessingEffect.Vignette:
                    return typeof(Vignette);
                case PostProcessingEffect.WhiteBalance:
                    return typeof(WhiteBalance);
                default:
                    throw new ArgumentOutOfRangeException(nameof(effect), effect, null);
            }
        }
    }
}
