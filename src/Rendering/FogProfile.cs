/*
 * Asset that wraps one FogSettings, reports its render pass event (before transparents when the
 * settings are missing) and links the settings back to itself on Awake.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Rendering {
	[Serializable]
	[CreateAssetMenu(fileName = "Fog Profile", menuName = "TalbeVik/Fog Profile")]
	public class FogProfile : ScriptableObject {

		public FogSettings m_Settings = new();

		public RenderPassEvent Event =>
			m_Settings ? m_Settings.m_Event : RenderPassEvent.BeforeRenderingTransparents;

		public bool Active => m_Settings && m_Settings.Active;

		void Awake() {
			m_Settings.Asset = this;
		}
	}
}
