/*
 * Describes one stage coach skin parsed from CSV text and links it to the unlock system. Init
 * registers the skin with the unlock library, SetUnlock attaches an UnlockDefinition, and
 * GetIsUnlocked then asks the current profile about that unlock.
 */
using Newtonsoft.Json;
using Assets.Code.Library;
using Assets.Code.Options;
using Assets.Code.Profile;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Game.StageCoach
{
    public class StageCoachSkinDefinition : SerializedLibraryElement<StageCoachSkinDefinition>, IUnlockable
    {
        /// <summary>
        /// Optional unlock id; when null, GetUnlockId falls back to the skin's own id.
        /// </summary>
        public readonly string m_UnlockId;

        private UnlockDefinition m_UnlockDefinition;

        public StageCoachSkinDefinition(string id, string csvText) : base(id)
        {
            CsvUtils.ParseText(csvText, m_Id, this);
        }

        public void Init()
        {
            LibraryUnlock.LibraryUnlockInstance.TrySetUnlockable(this);
        }

        public override bool Validate()
        {
            return true;
        }

        public string GetUnlockId()
        {
            return m_UnlockId ?? m_Id;
        }

        public bool GetHasUnlock()
        {
            return m_UnlockDefinition != null;
        }

        public bool GetIsUnlocked()
        {
            // A skin with no unlock attached counts as unlocked.
            var unlocked = true;

            if (m_UnlockDefinition != null)
            {
                unlocked = ProfileBhv.Instance.GetCurrentProfile()
                    .GetIsUnlocked(m_UnlockDefinition.m_Id);
            }

            return unlocked;
        }

        public void SetUnlock(UnlockDefinition unlockDefinition)
        {
            m_UnlockDefinition = unlockDefinition;
        }

        public string GetContentDescription()
        {
            return StageCoachSkinDescription.GetNameString(this);
        }

        public bool ValidateUnlock()
        {
            bool valid = true;
            // Fails only when an unlock id was given but no definition was attached through
            // SetUnlock; a skin without an unlock id always passes.
            if (m_UnlockId != null && m_UnlockDefinition == null)
            {
                UnityEngine.Debug.LogErrorFormat("Class: [{0}] has invalid m_UnlockId [{1}]", m_Id, m_UnlockId);
                valid = false;
            }
            return valid;
        }
    }
}
