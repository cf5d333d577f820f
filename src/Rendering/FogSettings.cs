/*
 * Holds one fog look (base fog, depth and vertical gradients, Mie and Rayleigh scattering, and an
 * optional overlay taken from a FogProfile), plus serialized editor flags. Apply hands the object
 * to DDFog as its global settings. Clear withdraws it only when DDFog's current settings compare
 * equal to it, and CopyCurrentSettings pulls DDFog's current settings in. CopyTo and Copy move
 * values between sets. AddWeighted adds another set's values scaled by a weight, so calling
 * ResetFogValues first and then AddWeighted once per source gives a weighted sum. The overlay
 * getters read as zero or null whenever the overlay flag is off, and that gating carries into
 * copying and blending.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;


namespace Assets.Code.Rendering
{
    /// <summary>
    /// Serializable lets Unity store the public and [SerializeField] fields inline in whatever
    /// object owns this instance, such as a FogProfile's m_Settings used below.
    /// </summary>
    [Serializable]
    public class FogSettings : FXSettings, IFogSettings
    {
        // pass workflow

        public RenderPassEvent m_Event = RenderPassEvent.BeforeRenderingTransparents;

        // fog section

        [Range(0f, 2f)]
        public float m_Exponent = 1f;
        [Range(-200f, 600f)]
        public float m_ScatterDistance = 150.0f;

        [Range(1f, 10000f)]
        public float m_NormalDistance = 100.0f;

        [Range(0f, 1f)]
        public float m_SkyboxBlend = 0f;
   

        [Range(0f, 3f)]
        public float m_FogIntensity = 1.0f;
        [Range(0f, 500f)]
        public float m_FogDensity = 10f;
        [Range(0f, 50f)]
        [Tooltip("How much the fog darkens the area.")]
        public float m_FogExtinction = 1.1f;

        [Range(1f, 100f)]
        public float m_FogNormalDist = 1f;
   

        [Range(-200f, 300f)]
        [Tooltip("Fog distance from camera.")]
        public float m_FogScatter = 0f;

        [Tooltip("World height at which the vertical blend begins")]
        public float m_SeaLevel = 0f;

        [Tooltip("Fog is most intense at sea level, then fades vertically. This controls the length of that fade. Larger values = more gradual fade")]
        public float m_Distance = 50f;
       
        public Gradient m_DepthGradient = new Gradient()
        {
            colorKeys = new GradientColorKey[2] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.white, 1f) },
            alphaKeys = new GradientAlphaKey[2] { new GradientAlphaKey(1f, 1f), new GradientAlphaKey(1f, 1f) },
        };

        [Range(0f, 1f)]
        [Tooltip("Vertical gradient strength vs. depth gradient strength")]
        public float m_GradBlend = 0.5f;

        public Gradient m_VerticalGradient = new Gradient()
        {
            colorKeys = new GradientColorKey[2] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.white, 1f) },
            alphaKeys = new GradientAlphaKey[2] { new GradientAlphaKey(1f, 1f), new GradientAlphaKey(1f, 1f) },
        };

        [Range(0f, 3f)]
        public float m_GradientLength = 1f;

        [Range(-1f, 1f)]
        public float m_VerticalOffset = 0f;
       

        // mie

        public float m_MieExtinction = 0f;
        /// <summary>
        /// The Mie fields sit outside the IFogSettings members this class copies. CopyTo copies
        /// them only to a concrete FogSettings, AddWeighted does not blend them, and ResetFogValues
        /// leaves them as they are.
        /// </summary>
        public bool m_MieOn = true;
        public Gradient m_MieRamp = new Gradient()
        {
            colorKeys = new GradientColorKey[2] { new GradientColorKey(new Color(0.95f, 0.75f, 0.5f), 0f), new GradientColorKey(new Color(1f, 0.9f, 8f), 1f) },
            alphaKeys = new GradientAlphaKey[2] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) },
        };
        public float m_MieIntensity = 1f;

        [Range(0f, 1000f)]
        public float m_MieDensity = 15f;
        [Range(0f, 1f)]
        public float m_Anisotropy = 0.9f;
        [Range(0f, 1f)]
        public float m_MieScale = 0.1f;
        public bool m_flipMie = false;


        // rayleigh section



        public bool m_rayleighOn=false; 
        public Gradient m_RayleighRamp = new Gradient()
        {
            colorKeys = new GradientColorKey[2] { new GradientColorKey(new Color(0.3f, 0.4f, 0.6f), 0f), new GradientColorKey(new Color(.5f, 0.6f, .8f), 1f) },
            alphaKeys = new GradientAlphaKey[2] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) },
        };
        public float m_RayleighIntensity = 1f;
        [Range(0f, 1000f)]
        public float m_RayleighDensity = 10f;
        public float m_RayleighExtinction = 1.1f;

        [Range(0f, 1f)]
        public float m_RayleighScatter = 0.33f;



        // overlay


        public bool m_Overlay = false;
        [SerializeField]
        private FogProfile m_OverlayProfile;
        [SerializeField]
        private float m_OverlayHeight;
        [SerializeField]
        private float m_OverlayDensity;
        [SerializeField]
        private float m_OverlayFalloff;


        // inspector 

        [SerializeField]
        private bool m_GeneralSection;

        [SerializeField]
        private bool m_FogSection;
        [SerializeField]
        private bool m_MieSection;
        [SerializeField]
        private bool m_RayleighSection;
        [SerializeField]
        private bool m_OverlaySection;


        // Misc

        [SerializeField]
        private bool m_NoMieRayleighWarningOK;


        /// <summary>
        /// Equals compares the name. Because CopyTo writes the source name plus "(Copy)", a set
        /// copied from one named "Fog" is called "Fog(Copy)" and no longer compares equal to its
        /// source.
        /// </summary>
        [SerializeField]
        private string m_Name;

        [SerializeField]
        private bool m_ShowTooltips;

        // control 

        private float m_Weight = 0f;



        /// <summary>
        /// Zeroes every value that AddWeighted accumulates, so a run of weighted adds starts from
        /// nothing. Event, UseOverlay, Name and the Mie and Rayleigh fields are left alone.
        /// </summary>
        public void ResetFogValues()
        {
            Weight = 0f;
            Exponent = 0f;
            ScatterDistance = 0f;
            NormalDistance = 0f;
            SkyboxBlend = 0f;
            FogIntensity = 0f;
            FogDensity = 0f;
            FogExtinction = 0f;
            FogScatter = 0f;
            SeaLevel = 0f;
            Distance = 0f;
            GradBlend = 0f;
            GradientLength = 0f;
            VerticalOffset = 0f;
            // The overlay setters write the backing fields whatever UseOverlay is, so these zeros
            // stick even while the overlay is off.
            OverlayDensity = 0f;
            OverlayHeight = 0f;
            OverlayFalloff = 0f;
            FogNormalDistance = 0f;

            // Fresh Gradient objects are assigned rather than editing the keys in place. CopyTo
            // shares gradient references, so editing in place could alter another set's gradients.
            VerticalGradient = new Gradient();
            DepthGradient = new Gradient();
        }



        // Public methods


        public override void Apply()
        {
            DDFog.AssignGlobalSettings(this, true);
        }


        /// <summary>
        /// Clears nothing unless DDFog's active settings equal this set by value. Then each slot
        /// (volume or global) that holds an equal set is cleared, and both can be cleared in one
        /// call.
        /// </summary>
        public override void Clear()
        {
            if ((bool)DDFog.Settings && DDFog.Settings.Equals(this))
            {
                if ((bool)DDFog.VolumeSettings && DDFog.VolumeSettings.Equals(this))
                {
                    DDFog.SetVolumeSettings(null, true);
                }

                if ((bool)DDFog.GlobalSettings && DDFog.GlobalSettings.Equals(this))
                {
                    DDFog.ClearGlobalSettings(true);
                }
            }
        }


        public override void CopyCurrentSettings()
        {
            // When DDFog has no current settings, this does nothing. Otherwise this set takes
            // their values and a name ending in "(Copy)".
            if ((bool)DDFog.Settings)
            {
                DDFog.Settings.CopyTo(this);
            }
        }

        /// <summary>
        /// Writes this set's shared values into target. A concrete FogSettings target also receives
        /// the Mie, Rayleigh and overlay-profile fields.
        /// </summary>
        public void CopyTo(IFogSettings target)
        {
            // The check uses value equality, so copying onto an equal set (this one included)
            // returns early and leaves the target's name unchanged.
            if (target.Equals(this))
            {
                return;
            }



            target.Exponent = Exponent;
            target.ScatterDistance = ScatterDistance;
            target.NormalDistance = NormalDistance;
            target.SkyboxBlend = SkyboxBlend;
            target.FogIntensity = FogIntensity;
            target.FogDensity = FogDensity;
            target.FogExtinction = FogExtinction;
            target.FogScatter = FogScatter;
            target.SeaLevel = SeaLevel;
            target.Distance = Distance;
            target.GradBlend = GradBlend;
            target.GradientLength = GradientLength;
            target.VerticalOffset = VerticalOffset;
            // The overlay values are read through getters that return 0 when UseOverlay is false.
            // A source with its overlay off therefore writes zeros into the target's stored
            // overlay height, falloff and density.
            target.OverlayHeight = OverlayHeight;
            target.OverlayFalloff = OverlayFalloff;
            target.OverlayDensity = OverlayDensity;
            target.FogNormalDistance = FogNormalDistance;
            target.UseOverlay = UseOverlay;
            // Gradient is a class, so source and target now hold the same Gradient instance, and
            // editing keys on one changes the other.
            target.VerticalGradient = VerticalGradient;
            target.DepthGradient = DepthGradient;

            // For a source named "Fog", the target becomes "Fog(Copy)". Copying that copy again
            // gives "Fog(Copy)(Copy)".
            target.Name = this.Name + "(Copy)";

            // An IFogSettings implementer other than FogSettings receives only the interface
            // values above.
            if (target is FogSettings full)
            {
                full.Event = Event;

                full.m_MieOn = m_MieOn;
                full.m_MieRamp = m_MieRamp;
                full.m_MieIntensity = m_MieIntensity;
                full.m_MieDensity = m_MieDensity;
                full.m_MieExtinction = m_MieExtinction;
                full.m_Anisotropy = m_Anisotropy;
                full.m_MieScale = m_MieScale;
                full.m_flipMie = m_flipMie;

                full.m_rayleighOn = m_rayleighOn;
                full.m_RayleighRamp = m_RayleighRamp;
                full.m_RayleighIntensity = m_RayleighIntensity;
                full.m_RayleighDensity = m_RayleighDensity;
                full.m_RayleighExtinction = m_RayleighExtinction;
                full.m_RayleighScatter = m_RayleighScatter;

                // The profile reference is shared, so the Overlay* setters on either set modify
                // the same nested settings.
                full.m_OverlayProfile = m_OverlayProfile;

                full.m_NoMieRayleighWarningOK = m_NoMieRayleighWarningOK;
                full.m_ShowTooltips = m_ShowTooltips;
            }
        }



        /// <summary>
        /// Adds set's value times blendWeight to each blendable value, with no normalising. After
        /// ResetFogValues, AddWeighted(a, 0.25) with a.FogDensity 10 and then AddWeighted(b, 0.75)
        /// with b.FogDensity 20 gives 2.5 + 15 = 17.5. Weights that do not sum to 1 scale the
        /// result. Gradients, UseOverlay, Name, Mie and Rayleigh are not blended.
        /// </summary>
        public void AddWeighted(IFogSettings set, float blendWeight)
        {
            Exponent += set.Exponent * blendWeight;
            NormalDistance += set.NormalDistance * blendWeight;
            ScatterDistance += set.ScatterDistance * blendWeight;
            SkyboxBlend += set.SkyboxBlend * blendWeight;

            // The left side reads this set's own gated getter. If UseOverlay is false here, the
            // old density reads as 0 and the stored value becomes just the new term. The setter
            // clamps at zero, so negative weights cannot make density negative.
            OverlayDensity += set.OverlayDensity * blendWeight;
            FogIntensity += set.FogIntensity * blendWeight;
            FogDensity += set.FogDensity * blendWeight;
            FogExtinction += set.FogExtinction * blendWeight;
            FogScatter += set.FogScatter * blendWeight;
            SeaLevel += set.SeaLevel * blendWeight;
            Distance += set.Distance * blendWeight;
            VerticalOffset += set.VerticalOffset * blendWeight;
            GradientLength += set.GradientLength * blendWeight;
            GradBlend += set.GradBlend * blendWeight;

            OverlayFalloff += set.OverlayFalloff * blendWeight;
            OverlayHeight += set.OverlayHeight * blendWeight;

            FogNormalDistance += set.FogNormalDistance * blendWeight;
        }

        /// <summary>
        /// Fills this set from proto by calling proto's own CopyTo with this set as the target.
        /// </summary>
        public void Copy(IFogSettings proto)
        {
            proto.CopyTo(this);
        }

        /// <summary>
        /// An auto-property that Unity does not serialize, and that neither Equals nor CopyTo uses.
        /// </summary>
        public ScriptableObject Asset { get; set; }

        /// <summary>
        /// Compares the stored fields one by one: name, event, every fog, Mie and Rayleigh value,
        /// the gradient and profile references, and the overlay backing fields without the
        /// UseOverlay gate. Editor flags, the warning flag, Weight and Asset are left out. Clear
        /// and Active rely on this comparison to recognise this set in DDFog.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FogSettings set
                        &&  set.m_Event == m_Event
                        &&  set.m_Exponent == m_Exponent
                        &&  set.m_ScatterDistance == m_ScatterDistance
                        &&  set.m_NormalDistance == m_NormalDistance
                        &&  set.SkyboxBlend == SkyboxBlend
                        &&  set.m_FogIntensity == m_FogIntensity
                        &&  set.m_FogDensity == m_FogDensity
                        &&  set.m_FogExtinction == m_FogExtinction
                        &&  set.m_FogScatter == m_FogScatter
                        &&  set.m_SeaLevel == m_SeaLevel
                        &&  set.m_Distance == m_Distance
                        &&  set.m_DepthGradient == m_DepthGradient
                        &&  set.m_GradBlend == m_GradBlend
                        &&  set.m_VerticalGradient == m_VerticalGradient
                        &&  set.m_GradientLength == m_GradientLength
                        &&  set.m_VerticalOffset == m_VerticalOffset


                        &&  set.m_MieOn == m_MieOn
                        &&  set.m_MieRamp == m_MieRamp
                        &&  set.m_MieIntensity == m_MieIntensity
                        &&  set.m_MieDensity == m_MieDensity
                        &&  set.m_MieExtinction == m_MieExtinction
                        &&  set.m_Anisotropy == m_Anisotropy
                        &&  set.m_MieScale == m_MieScale
                        &&  set.m_flipMie == m_flipMie

                        &&  set.m_rayleighOn == m_rayleighOn
                        &&  set.m_RayleighRamp == m_RayleighRamp
                        &&  set.m_RayleighIntensity == m_RayleighIntensity
                        &&  set.m_RayleighDensity == m_RayleighDensity
                        &&  set.m_RayleighExtinction == m_RayleighExtinction
                        &&  set.m_RayleighScatter == m_RayleighScatter

                        &&  set.m_OverlayDensity == m_OverlayDensity
                        &&  set.m_Overlay == m_Overlay
                        &&  set.m_OverlayProfile == m_OverlayProfile
                        &&  set.m_OverlayHeight == m_OverlayHeight
                        &&  set.m_OverlayFalloff == m_OverlayFalloff

                        &&  set.m_Name == m_Name
                        &&  set.m_FogNormalDist == m_FogNormalDist;
        }



     
        /// <summary>
        /// Read-only access to the profile, gated by UseOverlay. The field itself is reached
        /// through CopyTo or serialization.
        /// </summary>
        public FogProfile OverlayProfile
        {
            get
            {
                if (!m_Overlay)
                {
                    return null;
                }

                return m_OverlayProfile;
            }
        }

        /// <summary>
        /// Only the getter is gated: values set while the overlay is off are stored and appear once
        /// UseOverlay turns on.
        /// </summary>
        public float OverlayHeight
        {
            get
            {
                if (!m_Overlay)
                {
                    return 0f;
                }

                return m_OverlayHeight;
            }
            set
            {
                m_OverlayHeight = value;
            }
        }

        public float OverlayDensity
        {
            get
            {
                if (!m_Overlay)
                {
                    return 0f;
                }

                return m_OverlayDensity;
            }
            set
            {
                // Negative input is clamped, so setting -3 stores 0.
                m_OverlayDensity = Mathf.Max(0f, value);
            }
        }

        public float OverlayFalloff
        {
            get
            {
                if (!m_Overlay)
                {
                    return 0f;
                }

                return m_OverlayFalloff;
            }
            set
            {
                m_OverlayFalloff = value;
            }
        }

        /// <summary>
        /// True only when DDFog is active, its current Settings equal this set by value, and the
        /// game is playing or DDFogPass has edit-mode rendering enabled.
        /// </summary>
        public bool Active => DDFog.Active && DDFog.Settings.Equals(this) && (Application.isPlaying || DDFogPass.EditModeEnabled);

        public string Name
        {
            get { return m_Name; }

            set { m_Name = value; }
        }


        public override RenderPassEvent Event => m_Event;

        /// <summary>
        /// Unlike OverlayProfile, this ignores UseOverlay. It returns the profile's nested settings
        /// whenever a profile is assigned.
        /// </summary>
        public FogSettings OverlaySettings => (!m_OverlayProfile) ? null : m_OverlayProfile.m_Settings;

        /// <summary>
        /// Requires all three: UseOverlay on, overlay density above zero (already 0 when the flag
        /// is off), and a nested settings object present.
        /// </summary>
        public bool HasOverlay => UseOverlay && OverlayDensity > 0f && OverlaySettings;

        public float Exponent
        {
            get { return m_Exponent; }
            set { m_Exponent = value; }
        }

        public float ScatterDistance
        {
            get { return m_ScatterDistance; }

            set { m_ScatterDistance = value; }
        }

        public float SkyboxBlend
        {
            get { return m_SkyboxBlend; }
            set
            {
                m_SkyboxBlend = value;
            }
        }

        public float NormalDistance
        {
            get { return m_NormalDistance; }
            set { m_NormalDistance = value; }
        }

        public float FogIntensity
        {
            get { return m_FogIntensity; }
            set { m_FogIntensity = value; }
        }

        /// <summary>
        /// Reads and writes the profile's nested settings rather than this set. With no overlay
        /// settings, reads give 0 and writes are dropped. UseOverlay is not checked.
        /// </summary>
        public float OverlayFogIntensity
        {
            get
            {
                if (!OverlaySettings)
                {
                    return 0f;
                }
                return OverlaySettings.FogIntensity;
            }
            set
            {
                if ((bool)OverlaySettings)
                {
                    OverlaySettings.FogIntensity = value;
                }
            }
        }

        public float FogDensity
        {
            get { return m_FogDensity; }
            set { m_FogDensity = value; }
        }

        public float FogExtinction
        {
            get { return m_FogExtinction; }
            set { m_FogExtinction = value; }
        }

        public float FogScatter
        {
            get { return m_FogScatter; }

            set { m_FogScatter = value; }
        }

        public float Distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        public float SeaLevel
        {
            get { return m_SeaLevel; }
            set { m_SeaLevel = value; }
        }

        public float VerticalOffset
        {
            get { return m_VerticalOffset; }
            set { m_VerticalOffset = value; }
        }

        /// <summary>
        /// Writes go into the assigned profile's settings, so every FogSettings that references the
        /// same profile sees the new offset.
        /// </summary>
        public float OverlayVerticalOffset
        {
            get
            {
                if (!m_OverlayProfile)
                {
                    return 0f;
                }

                return m_OverlayProfile.m_Settings.VerticalOffset;
            }
            set
            {
                if ((bool)m_OverlayProfile)
                {
                    m_OverlayProfile.m_Settings.VerticalOffset = value;
                }
            }
        }

        public float GradientLength
        {
            get { return m_GradientLength; }
            set { m_GradientLength = value; }
        }

        /// <summary>
        /// Works like OverlayFogIntensity, but reads and writes the nested m_GradientLength field
        /// directly. With no overlay settings, the value reads as 0 and writes are dropped.
        /// </summary>
        public float OverlayGradientLength
        {
            get
            {
                if (!OverlaySettings)
                {
                    return 0f;
                }
                return OverlaySettings.m_GradientLength;
            }
            set
            {
                if ((bool)OverlaySettings)
                {
                    OverlaySettings.m_GradientLength = value;
                }
            }
        }

        public float GradBlend
        {
            get { return m_GradBlend; }
            set { m_GradBlend = value; }
        }

        public float OverlayGradBlend
        {
            get
            {
                if (!OverlaySettings)
                {
                    return 0f;
                }
                return OverlaySettings.GradBlend;
            }
            set
            {
                if ((bool)OverlaySettings)
                {
                    OverlaySettings.m_GradBlend = value;
                }
            }
        }

        /// <summary>
        /// This is backed by m_FogNormalDist, which is a separate value from NormalDistance
        /// (m_NormalDistance). Both are copied and blended on their own.
        /// </summary>
        public float FogNormalDistance
        {
            get { return m_FogNormalDist; }
            set { m_FogNormalDist = value; }
        }

        /// <summary>
        /// The setter clamps to the range 0 to 1, so 1.4 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public float Weight
        {
            get { return m_Weight; }
            set { m_Weight = Mathf.Clamp01(value); }
        }

        public bool UseOverlay
        {
            get { return m_Overlay; }
            set { m_Overlay = value; }
        }

        public Gradient VerticalGradient
        {
            get { return m_VerticalGradient; }
            set { m_VerticalGradient = value; }
        }

        /// <summary>
        /// Assignment stores the reference, so the caller and this set share the Gradient object.
        /// </summary>
        public Gradient DepthGradient
        {
            get { return m_DepthGradient; }
            set { m_DepthGradient = value; }
        }



        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
