/*
 * Defines a palette cosmetic that pushes its material property settings onto MaterialPropertyBhv
 * targets at a fixed priority. It tracks, by Unity instance id, the targets it is currently
 * applied to. Each RemoveOverrides undoes one target's ApplyOverrides, and the id set exists only
 * while at least one target holds the palette.
 */
using System.Collections.Generic;
using Assets.Code.Rendering;
using UnityEngine;

namespace Assets.Code.Actor
{
    [CreateAssetMenu(menuName="TalbeVik/Resources/ActorPalette", order=-10)]
    public class ResourceActorPalette : ResourceActorCosmetic
    {
        /// <summary>
        /// Every AddTarget call from any palette uses this fixed priority.
        /// </summary>
        private const int PALETTE_OVERRIDE_PRIORITY = 5;

        [SerializeField]
        private string m_PaletteShortName;

        [SerializeField]
        private MaterialPropertySettings m_MaterialPropertySettings;

        private HashSet<int> m_AppliedToInstanceIds;

        public string PaletteShortName
        {
            get { return this.m_PaletteShortName; }
        }

        public void ApplyOverrides(MaterialPropertyBhv mpb)
        {
            // The set is created lazily, so a palette that was never applied holds no set.
            if (this.m_AppliedToInstanceIds == null)
            {
                this.m_AppliedToInstanceIds = new HashSet<int>();
            }

            this.m_AppliedToInstanceIds.Add(mpb.GetInstanceID());

            this.m_MaterialPropertySettings.AddTarget(mpb, PALETTE_OVERRIDE_PRIORITY, this, 1.0f);
        }

        public void RemoveOverrides(MaterialPropertyBhv mpb)
        {
            // Without settings there is nothing to remove, so the id set is left untouched.
            if (this.m_MaterialPropertySettings == null)
            {
                return;
            }

            this.m_MaterialPropertySettings.RemoveTarget(mpb, this);
            if (this.m_AppliedToInstanceIds == null)
            {
                return;
            }

            this.m_AppliedToInstanceIds.Remove(mpb.GetInstanceID());

            // Dropping the set once it is empty means the next ApplyOverrides starts a fresh one.
            if (this.m_AppliedToInstanceIds.Count == 0)
            {
                this.m_AppliedToInstanceIds = null;
            }
        }
    }
}
