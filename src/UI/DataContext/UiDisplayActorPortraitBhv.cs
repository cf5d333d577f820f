/*
 * Shows an actor's portrait on this object's Image whenever the bound data-context value changes.
 * An int value is treated as an actor GUID: it is checked, then looked up in the actor instance
 * library to get its data id. A string value is used as the data id directly, and any other type
 * logs a warning. Once the campaign exists and is initialised, the data id selects an actor
 * resource, and that resource's portrait of the configured type becomes the image's
 * overrideSprite.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.DataContext
{
    [RequireComponent(typeof(Image))]
    [AddComponentMenu("TalbeVik/UI/UiDisplayActorPortraitBhv")]
    public class UiDisplayActorPortraitBhv : UiDisplayDataContextElement
    {
        private Image m_Image;

        [SerializeField] [Tooltip("The type of portrait to display")]
        private ResourceActor.PortraitIconType m_portraitIconType;

        protected override void OnChange(IReadDataContextValue value)
        {
            // Stays null for an invalid GUID or an unsupported type, and the image is then left as
            // it was.
            string actorDataId = null;

            switch (value.CurrentDataType)
            {
                case DataContextValue.DataType.Int:
                    // The int is reinterpreted as an unsigned GUID before it is validated.
                    uint actorGuid = (uint)value.IntValue;
                    if (!ActorUtils.IsValid(actorGuid))
                    {
                        break;
                    }

                    ActorInstance actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                    actorDataId = actorInstance.ActorDataId;
                    break;
                case DataContextValue.DataType.String:
                    actorDataId = value.StringValue;
                    break;
                default:
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG,
                        $"Cannot retrieve actor portrait data by {value.CurrentDataType} type.", gameObject);
                    break;
            }

            if (!string.IsNullOrEmpty(actorDataId))
            {
                // Until the campaign is up, a valid id is ignored and the image keeps its current
                // sprite.
                if (!CampaignBhv.HasInstance(false) || !CampaignBhv.IsInitialized)
                {
                    return;
                }

                ResourceActor actorData = ResourceDatabaseActors.Instance.GetResource(actorDataId);
                // A missing resource sets overrideSprite to null, so the Image falls back to its
                // own sprite instead of showing a stale portrait.
                Image.overrideSprite = actorData != null ? actorData.GetPortraitIconByType(m_portraitIconType) : null;
            }
        }

        /// <summary>
        /// Base validation runs only in play mode, so editing this component in the inspector
        /// outside play mode does nothing here.
        /// </summary>
        protected override void OnValidate()
        {
            if (Application.isPlaying)
            {
                base.OnValidate();
            }
        }
        
        /// <summary>
        /// Fetched lazily on first use and cached. RequireComponent guarantees the Image exists.
        /// </summary>
        private Image Image
        {
            get
            {
                if (m_Image == null)
                {
                    m_Image = GetComponent<Image>();
                }

                return m_Image;
            }
        }
    }
}
