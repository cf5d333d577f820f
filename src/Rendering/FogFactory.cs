using System.Collections.Generic;
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.Rendering {

	/// <summary>
	/// Static holder of the current fog values for the renderer. BlendFog recomputes every
	/// property; nothing else here writes them.
	/// </summary>
	public static class FogFactory {

		public static bool ShouldUseHeroStoryWorkaround() {
			return GameModeMgr.CurrentMode == GameModeType.HERO_STORY_INTRO;
		}

		// Some global Exposed Variables -----------------------------------------------------------------------------

		public static float BaseWeight { get; private set; }

		public static bool AffectSkybox { get; private set; }

		public static float Exponent { get; private set; }
		public static float OverlayExponent { get; private set; }

		public static float NormalDistance { get; private set; }
		public static float ScatterDistance { get; private set; }

		public static float OverlayDensity { get; private set; }

		public static float OverlayHeight { get; private set; }

		public static float OverlayFalloff { get; private set; }

		public static float SkyboxBlend { get; private set; }

		public static float FogIntensity { get; private set; }
		public static float OverlayFogIntensity { get; private set; }

		public static float FogDensity { get; private set; }
		public static float OverlayFogDensity { get; private set; }

		public static float FogExtinction { get; private set; }
		public static float OverlayFogExtinction { get; private set; }

		public static float FogScatter { get; private set; }
		public static float OverlayFogScatter { get; private set; }

		public static float Distance { get; private set; }
		public static float OverlayDistance { get; private set; }

		public static float SeaLevel { get; private set; }
		public static float OverlaySeaLevel { get; private set; }

		public static float VerticalOffset { get; private set; }
		public static float OverlayVerticalOffset { get; private set; }

		public static float GradientLength { get; private set; }
		public static float OverlayGradientLength { get; private set; }

		public static float GradBlend { get; private set; }
		public static float OverlayGradBlend { get; private set; }

		public static float FogNormalDistance { get; private set; }

		public static bool UseOverlay { get; private set; }

		public static bool Refreshing { get; private set; }

		public static Gradient DepthGradient { get; private set; }
		public static Gradient VerticalGradient { get; private set; }

		public static Gradient OverlayDepthGradient { get; private set; } = new Gradient();
		public static Gradient OverlayVerticalGradient { get; private set; } = new Gradient();

		public static Gradient MieRamp { get; private set; }

		public static IReadOnlyList<FogVolume> ActiveVolumes => _activeVolumes;
 
		static List<FogVolume> _activeVolumes = new();

		// --------------------------------------------------------------------------------------------------------------

		/// <summary>
		/// Takes the active eligible fog volumes and blends them based on their dynamic weights
		/// </summary>
		public static void BlendFog() {
			// The global settings win over the instance settings. If neither exists, the method
			// logs and returns, leaving every exposed value as it was.
			var baseFog = DDFog.GlobalSettings ? DDFog.GlobalSettings : DDFog.InstanceSettings;
			if (!baseFog) {
				Debug.LogWarning("Something is attempting to blend fog but there are no fog settings initialized");
				return;
			}

			// Stays true only while BlendFog is running, so readers can tell the values are
			// half-updated.
			Refreshing = true;

			var eligibles = FogVolume.Eligible;
			if (eligibles.Count == 0) {
				// With no eligible volumes the base fog is used as is, with its overlay only when
				// HasOverlay is set, and the volume list is emptied.
				SetFromProto(baseFog, baseFog.HasOverlay ? baseFog.OverlaySettings : null);
				BaseWeight = 1f;
				_activeVolumes.Clear();
				DDFog.SetVolumeSettings(null, false);
				Refreshing = false;
				return;
			}
			
			if (eligibles.Count == 1) {
				var singleSettings = eligibles[0].Profile.m_Settings;
				// baseFog was already checked non-null above, so this branch and the one at the
				// SetVolumeSettings call are not taken. The single volume is always blended
				// against the base.
				if (!baseFog) {
					SetFromProto(singleSettings, singleSettings.OverlaySettings);
				}
				else {
					// The first argument is the volume's own weight, so weight 1 means all volume
					// and 0 means all base.
					SetBlended(eligibles[0].Weight, baseFog, singleSettings, singleSettings.OverlaySettings, ShouldUseHeroStoryWorkaround());
				}
				// Example: a single volume of weight 0.3 leaves the base fog 0.7.
				BaseWeight = 1f - eligibles[0].Weight;
				eligibles[0].BlendWeight = eligibles[0].Weight;
				// A fresh list is assigned instead of clearing, so a list a caller got from
				// ActiveVolumes before this call is left unchanged.
				_activeVolumes = new List<FogVolume> {eligibles[0]};
				if (!baseFog) {
					DDFog.SetVolumeSettings(singleSettings, false);
				}
				DDFog.VolumeSender = eligibles[0].gameObject.scene;
				Refreshing = false;
				return;
			}

			DDFog.SetVolumeSettings(null, false);
			DDFog.VolumeSender = eligibles[0].gameObject.scene;
			
			// if we're here then there are multiple pieces of eligible fog
			var finalSettings = new FogSettings();
			finalSettings.ResetFogValues();
			var overlaySettings = new FogSettings();
			overlaySettings.ResetFogValues();
			
			// create some arrays to hold the gradients
			var depthGradients = new List<Gradient>();
			var vertGradients = new List<Gradient>();
			
			var depthGradientsOverlay = new List<Gradient>();
			var vertGradientsOverlay = new List<Gradient>();
			
			var finalList = new List<FogVolume>();
			
			// iterate through the eligible volumes
			foreach (var vol in eligibles) {
				// if this fog has zero weight we ignore it (this technically shouldn't happen since eligibles should only include volumes with weight)
				if (vol.Weight == 0f) {
					vol.BlendWeight = 0f;
					continue;
				}

				// if this has reached the final weight we ignore this volume
				if (finalSettings.Weight >= 1f) {
					vol.BlendWeight = 0f;
					continue; 
				}
				
				// Volumes are taken in Eligible order, and the earliest ones use up the weight
				// budget first.
				var iWeight = vol.Weight;
				// get the blend weight for this fog
				// the issue here is that some of the fog primarily affecting the foreground will have large weights
				// and not "run out" of weight at all before reaching the cutoff
				// in that case the foreground fog could suddenly pop out when the weight number came to an end
				// so instead here we give precedence to the foreground fog's color and what not-- the background color isn't seen unless there is weight remaining
				if (finalSettings.Weight + iWeight > 1) {
					// we subtract the remaining amount of weight added by this fog, so the weight doesn't go above 1
					var overlap = finalSettings.Weight + iWeight - 1;
					// Example: 0.7 already used and a volume of weight 0.5 gives an overlap of
					// 0.2, so it blends at 0.3 and the total reaches exactly 1.
					vol.BlendWeight = vol.Weight - overlap;
				}
				else {
					vol.BlendWeight = vol.Weight;
				}
				
				// this clamp probably isn't necessary anymore but doesn't hurt to include it
				finalSettings.Weight = Mathf.Clamp01(finalSettings.Weight + vol.Weight);
				
				// A volume that got no weight adds no gradients and is left out of the active
				// list.
				if (vol.BlendWeight == 0f) {
					continue;
				}

				var w = vol.BlendWeight;
				// here we add the weighted settings from this volume into the final settings
				// which can only be overwritten by foreground fog, since that was added first
				finalSettings.AddWeighted(vol.Settings, w);
				
				// most settings use lerps, but gradients don't, so hold onto these gradients to add later
				depthGradients.Add(FXUtils.WeightedGradient(vol.Settings.m_DepthGradient, w));
				vertGradients.Add(FXUtils.WeightedGradient(vol.Settings.m_VerticalGradient, w));

				if (vol.Settings.HasOverlay) {
					overlaySettings.AddWeighted(vol.Settings.OverlaySettings, w);
					
					depthGradientsOverlay.Add(FXUtils.WeightedGradient(vol.Settings.OverlaySettings.m_DepthGradient, w));
					vertGradientsOverlay.Add(FXUtils.WeightedGradient(vol.Settings.OverlaySettings.m_VerticalGradient, w));
				}
				
				finalList.Add(vol);
			}
			
			// determines whether or not the overlay settings will be applied as a final step in shader later
			finalSettings.UseOverlay = (vertGradientsOverlay.Count > 0) || (depthGradientsOverlay.Count > 0);

			// The gradients were each scaled by their blend weight, so these sums combine the
			// volumes by weight.
			finalSettings.DepthGradient = FXUtils.SumGradient(depthGradients.ToArray());
			finalSettings.VerticalGradient = FXUtils.SumGradient(vertGradients.ToArray());
			overlaySettings.DepthGradient = FXUtils.SumGradient(depthGradientsOverlay.ToArray());
			overlaySettings.VerticalGradient = FXUtils.SumGradient(vertGradientsOverlay.ToArray());
			
			// The volumes took finalSettings.Weight in total, and the base gets whatever is left,
			// clamped so it cannot go below 0.
			BaseWeight = 1f - finalSettings.Weight;

			if (!baseFog) {
				SetFromProto(finalSettings, finalSettings.UseOverlay ? overlaySettings : null);
			}
			else {
				// SetBlended treats its weight as the share of blendFog, so the volumes' share
				// is passed, as in the single-volume case.
				SetBlended(1f - BaseWeight, baseFog, finalSettings, finalSettings.UseOverlay ? overlaySettings : null, ShouldUseHeroStoryWorkaround());
			}
			
			// set the active volumes list for debug purposes
			_activeVolumes = finalList;
				
			Refreshing = false;
		}

		/// <summary>
		/// weight is blendFog's share, from 0 to 1, and baseFog gets 1 - weight. useGradientFix
		/// inverts the factor only for the two main gradients.
		/// </summary>
		static void SetBlended(float weight, FogSettings baseFog, FogSettings blendFog, FogSettings overlay, bool useGradientFix) {

			Exponent = blendFog.m_Exponent * weight + baseFog.m_Exponent * (1f - weight);
			NormalDistance = blendFog.m_NormalDistance * weight + baseFog.m_NormalDistance * (1f - weight);
			ScatterDistance = blendFog.m_ScatterDistance * weight + baseFog.m_ScatterDistance * (1f - weight);
			SkyboxBlend = blendFog.m_SkyboxBlend * weight + baseFog.m_SkyboxBlend * (1f - weight);
			// The skybox is affected exactly when the blended SkyboxBlend is positive.
			AffectSkybox = SkyboxBlend > 0f;

			// when fog weight is 0.5, the colors for some reason get put back by a full fog step
			// this is a temp fix to make fog proceed at the correct rate while blending
			var w = useGradientFix ? 1f - weight : weight;
			DepthGradient = FXUtils.Lerp(baseFog.m_DepthGradient, blendFog.m_DepthGradient, w);
			VerticalGradient = FXUtils.Lerp(baseFog.m_VerticalGradient, blendFog.m_VerticalGradient, w);

			FogIntensity = blendFog.m_FogIntensity * weight + baseFog.m_FogIntensity * (1f - weight);
			FogDensity = blendFog.m_FogDensity * weight + baseFog.m_FogDensity * (1f - weight);
			FogExtinction = blendFog.m_FogExtinction * weight + baseFog.m_FogExtinction * (1f - weight);
			FogScatter = blendFog.m_FogScatter * weight + baseFog.m_FogScatter * (1f - weight);
			Distance = blendFog.m_Distance * weight + baseFog.m_Distance * (1f - weight);
			SeaLevel = blendFog.m_SeaLevel * weight + baseFog.m_SeaLevel * (1f - weight);
			FogNormalDistance = blendFog.m_FogNormalDist * weight + baseFog.m_FogNormalDist * (1f - weight);
			VerticalOffset = blendFog.VerticalOffset * weight + baseFog.VerticalOffset * (1f - weight);
			GradientLength = blendFog.GradientLength * weight + baseFog.GradientLength * (1f - weight);
			GradBlend = blendFog.GradBlend * weight + baseFog.GradBlend * (1f - weight);
			
			// sets whether or not to use the overlay, just a basic conditional to see if it should be in the shader at all
			if (weight == 0) {
				UseOverlay = baseFog.m_Overlay && baseFog.OverlaySettings;
			}
			else if (weight >= 1f) {
				UseOverlay = blendFog.m_Overlay && blendFog.OverlaySettings;
			}
			else {
				UseOverlay = (baseFog.m_Overlay && baseFog.OverlaySettings) ||
				             (blendFog.m_Overlay && blendFog.OverlaySettings);
			}

			OverlayDensity = blendFog.OverlayDensity * weight + baseFog.OverlayDensity * (1f - weight);
			OverlayHeight = blendFog.OverlayHeight * weight + baseFog.OverlayHeight * (1f - weight);
			OverlayFalloff = blendFog.OverlayFalloff * weight + baseFog.OverlayFalloff * (1f - weight);

			// A side with no overlay lerps against an empty Gradient instead of null.
			OverlayDepthGradient = FXUtils.Lerp(
				baseFog.OverlaySettings ? baseFog.OverlaySettings.m_DepthGradient : new Gradient(),
				overlay ? overlay.DepthGradient : new Gradient(), weight);
			OverlayVerticalGradient = FXUtils.Lerp(
				baseFog.OverlaySettings ? baseFog.OverlaySettings.VerticalGradient : new Gradient(),
				overlay ? overlay.VerticalGradient : new Gradient(), weight);
			
			// The overlay scalars come from the overlay only and are not blended. They stay
			// unchanged when overlay is null.
			SetOverlayProps(overlay);
		}

		/// <summary>
		/// Copies proto straight across with no blending. A null proto leaves every value
		/// untouched.
		/// </summary>
		static void SetFromProto(FogSettings proto, FogSettings overlay) {
			if (!proto) {
				return;
			}

			Exponent = proto.Exponent;
			NormalDistance = proto.NormalDistance;
			ScatterDistance = proto.ScatterDistance;
			OverlayDensity = proto.OverlayDensity;
			SkyboxBlend = proto.SkyboxBlend;
			AffectSkybox = SkyboxBlend > 0f;
			DepthGradient = proto.DepthGradient;
			VerticalGradient = proto.VerticalGradient;
			FogIntensity = proto.FogIntensity;
			FogDensity = proto.FogDensity;
			FogExtinction = proto.FogExtinction;
			FogScatter = proto.FogScatter;
			Distance = proto.Distance;
			SeaLevel = proto.SeaLevel;
			VerticalOffset = proto.VerticalOffset;
			GradientLength = proto.GradientLength;
			GradBlend = proto.GradBlend;
			OverlayHeight = proto.OverlayHeight;
			OverlayFalloff = proto.OverlayFalloff;
			FogNormalDistance = proto.FogNormalDistance;
			// UseOverlay needs both the proto's flag and an overlay instance.
			UseOverlay = proto.UseOverlay && overlay;
			OverlayDepthGradient = overlay ? overlay.DepthGradient : new Gradient();
			OverlayVerticalGradient = overlay ? overlay.VerticalGradient : new Gradient();
			
			SetOverlayProps(overlay);
		}

		/// <summary>
		/// With no overlay the Overlay* scalars keep their previous values, so callers should check
		/// UseOverlay before using them.
		/// </summary>
		static void SetOverlayProps(FogSettings overlay) {
			if (!overlay) {
				return;
			}
			
			OverlayVerticalOffset = overlay.VerticalOffset;
			OverlayGradientLength = overlay.GradientLength;
			OverlayGradBlend = overlay.GradBlend;
			OverlayFogIntensity = overlay.FogIntensity;
			OverlayFogDensity = overlay.FogDensity;
			OverlayFogExtinction = overlay.FogExtinction;
			OverlayFogScatter = overlay.FogScatter;
			OverlayExponent = overlay.Exponent;
			OverlayDistance = overlay.Distance;
			OverlaySeaLevel = overlay.SeaLevel;
		}
	}
}
