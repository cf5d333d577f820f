/*
 * Enables emission on a set of particle systems while the active road material is one of the
 * configured types, and disables it otherwise. The state is applied from RoadMaterialMgr at Start
 * and again each time driving mode begins. It is also applied from the event's material whenever
 * EventRoadMaterialChanged arrives. Emission is toggled rather than the systems being stopped, so
 * particles already emitted finish their lifetime.
 */
using Assets.Code.Events;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Utils;
using System;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
	public class WheelRoadMaterialVfxBhv : MonoBehaviour, IGameModeEnterStart
	{
		[SerializeField, Tooltip("To enable/disable based on the active road material.")]
		ParticleSystem[] m_particleSystems;
		[SerializeField, Tooltip("The materials that set this VFX active.")]
		private SelectionRoadMaterialType[] m_roadMaterialTypes;

		/// <summary>
		/// Builds a new array on every read, resolving each serialized selection with GetSelection
		/// in order. Changing the returned array does not affect m_roadMaterialTypes.
		/// </summary>
		public RoadMaterialType[] RoadMaterialTypes 
		{
			get
			{
				System.Collections.Generic.List<RoadMaterialType> roadMaterialTypes = new System.Collections.Generic.List<RoadMaterialType>();
				foreach(SelectionRoadMaterialType type in m_roadMaterialTypes)
				{
					roadMaterialTypes.Add(type.GetSelection());
				}
				return roadMaterialTypes.ToArray();
			}
		}

		private void Start()
		{
			AddListeners();
			UpdateParticleSystemActivations(SingletonMonoBehaviour<RoadMaterialMgr>.Instance.GetActiveRoadMaterial());
		}

		private void OnDestroy()
		{
			RemoveListeners();
		}

		private void AddListeners()
		{
			EventManager.AddListener<EventRoadMaterialChanged>(HandleEventRoadMaterialChanged, false, EventManager.PRIORITY_VERY_LOW);
		}

		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventRoadMaterialChanged>(HandleEventRoadMaterialChanged);
		}

		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			if(enteringGameMode == GameModeType.DRIVING)
			{
				UpdateParticleSystemActivations(SingletonMonoBehaviour<RoadMaterialMgr>.Instance.GetActiveRoadMaterial());
			}
		}

		private void HandleEventRoadMaterialChanged(EventRoadMaterialChanged evt)
		{
			UpdateParticleSystemActivations(evt.m_type);
		}

		private void UpdateParticleSystemActivations(RoadMaterialType roadMaterialType)
		{
			// For example, with selections for two materials, an event for either one enables
			// every listed system, and any other material disables them all. An empty selection
			// array always yields false.
			bool active = Array.FindIndex(m_roadMaterialTypes, type => type.GetSelection() == roadMaterialType) >= 0;
			for(int index = 0; index < m_particleSystems.Length; ++index)
			{
				// EmissionModule is a struct that writes through to its particle system, so
				// setting enabled on this local copy takes effect.
				ParticleSystem.EmissionModule emissionModuleCache = m_particleSystems[index].emission;
				emissionModuleCache.enabled = active;
			}
		}
	}
}
