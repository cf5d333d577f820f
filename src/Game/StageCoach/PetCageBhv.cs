/*
 * Plays particle effects on the pet cage coach upgrade in response to game events. Listeners are
 * registered in OnEnable and removed in OnDisable. An inspected pet plays one effect. Entering an
 * ambush, or a combat route, plays the barricade effect, and a rough-patch route plays its own
 * effect. OnEquipped is called from outside and plays the equip effect. In play mode, enabling
 * also asserts that all four particle fields are assigned.
 */
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Tests;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Game.StageCoach
{
    public class PetCageBhv : MonoBehaviour, IStageCoachVisualUpgrade, IMonobehaviourValidationTest
    {
        [SerializeField] private ParticleSystem m_EquippedVfx = null;
        [SerializeField] private ParticleSystem m_PetInspectedVfx = null;
        [SerializeField] private ParticleSystem m_RoughPatchVfx = null;
        [SerializeField] private ParticleSystem m_BarricadeVfx = null;


        private void AddListener()
        {
            EventManager.AddListener<EventInspectPet>(Handle_EventInspectPet);
            EventManager.AddListener<EventRoadEventEnter>(Handle_EventRoadEventEnter);
        }

        private void RemoveListener()
        {
            EventManager.RemoveListener<EventInspectPet>(Handle_EventInspectPet);
            EventManager.RemoveListener<EventRoadEventEnter>(Handle_EventRoadEventEnter);
        }

        private void Handle_EventInspectPet(EventInspectPet evt)
        {
            TryPlayVfx(m_PetInspectedVfx);
        }

        private void Handle_EventRoadEventEnter(EventRoadEventEnter evt)
        {
            // Ambush events need no route lookup and go straight to the barricade effect.
            if (evt.m_category == RoadEventCategory.AMBUSH)
            {
                TryPlayVfx(m_BarricadeVfx);
                return;
            }
            
            if (evt.m_category == RoadEventCategory.ROUTE)
            {
                // For route events, the road event id is the key into the route definition
                // library. Route types other than combat and rough patch play nothing.
                RouteDefinition route = SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.GetLibraryElement(evt.m_roadEvent.RoadEventId);
                if (route.m_RouteType == RouteType.COMBAT)
                {
                    TryPlayVfx(m_BarricadeVfx);
                    return;
                }

                if (route.m_RouteType == RouteType.ROUGH_PATCH)
                {
                    TryPlayVfx(m_RoughPatchVfx);
                    return;
                }
            }
        }

        private void OnEnable()
        {
            AddListener();
            // IsPlaying(this) keeps the reference assertions out of edit-mode enables.
            if (Application.IsPlaying(this))
            {
                SerializedFieldValidationTest();
            }
        }

        private void OnDisable()
        {
            RemoveListener();
        }
        
        private void TryPlayVfx(ParticleSystem particleSystem)
        {
            if (particleSystem != null)
            {
                // The effect is stopped first so a repeat event restarts it. StopEmitting lets
                // particles already in flight finish instead of clearing them.
                if (particleSystem.isPlaying)
                {
                    particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }

                particleSystem.Play(true);
            }
            else
            {
                Debug.LogError("ParticleSystem not assigned", this);
            }
        }

        public void OnEquipped()
        {
            // Unlike TryPlayVfx, this call has no null check, so m_EquippedVfx must be assigned.
            m_EquippedVfx.Play(true);
        }

        public void SerializedFieldValidationTest()
        {
            MonobehaviourTestHelpers.AssertReferenceHelper(this, 
                m_EquippedVfx, 
                nameof(m_EquippedVfx));
            
            MonobehaviourTestHelpers.AssertReferenceHelper(this, 
                m_PetInspectedVfx, 
                nameof(m_PetInspectedVfx));
            
            MonobehaviourTestHelpers.AssertReferenceHelper(this, 
                m_RoughPatchVfx, 
                nameof(m_RoughPatchVfx));
            
            MonobehaviourTestHelpers.AssertReferenceHelper(this, 
                m_BarricadeVfx, 
                nameof(m_BarricadeVfx));
        }
    }
}
