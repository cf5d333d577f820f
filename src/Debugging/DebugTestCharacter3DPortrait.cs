/*
 * A debug component that renders the actor with m_ActorGuid into a child
 * RenderCharacterToTextureBhv portrait. OnScenesLoadedStart marks the component initialized and
 * shows the actor at once. In play mode, OnValidate marks the portrait dirty when the guid is
 * valid, so an inspector edit is redisplayed on the next Update. Update redisplays only when the
 * portrait is both dirty and initialized.
 */
using Assets.Code.Loading;
using Assets.Code.UI.Rendering;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Debugging
{	
	public class DebugTestCharacter3DPortrait : MonoBehaviour, IScenesLoadedStart
	{
        #region serialized fields

        [SerializeField]
        private uint m_ActorGuid = 1;

        #endregion

        #region private and protected members

        private bool m_IsInitialized;
        /// <summary>
        /// Starts true, so the first Update after OnScenesLoadedStart displays the character once
        /// more.
        /// </summary>
        bool m_IsDirty = true;

		#endregion

		#region unity lifecycle

		private void OnValidate()
		{
			if(!Application.isPlaying)
			{
				return;
            }

            // An invalid guid leaves the flag unchanged, so the portrait keeps the last valid
            // actor.
            if (ActorUtils.IsValid(m_ActorGuid))
			{
                m_IsDirty = true;
			}
		}

		private void DisplayCharacter(uint guid)
        {
			// Searched on every call. A failure to set the character is logged as an error.
			var portrait = GetComponentInChildren<RenderCharacterToTextureBhv>();
			if (!portrait.TrySetActiveCharacter(guid) )
            {
                Debug.LogError($"Couldn't display actor {guid}.", gameObject);
            }
        }

        public void OnScenesLoadedStart()
        {
			m_IsInitialized = true;
            DisplayCharacter(m_ActorGuid);
		}

		void Update()
		{
			if(m_IsDirty && m_IsInitialized)
			{
                m_IsDirty = false;

                DisplayCharacter(m_ActorGuid);
            }
		}

        #endregion
    }
}
