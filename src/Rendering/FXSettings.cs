using System;
using UnityEngine.Rendering.Universal;
namespace Assets.Code.Rendering
{
	/// <summary>
	/// Derive from this class to add your own settings.
	/// </summary>
    [Serializable]
	public abstract class FXSettings
	{
		#region Serialized Properties
		public virtual RenderPassEvent Event{ get; set; }
		#endregion

		/// <summary>
		/// Applies these settings. Only called when selected FogVolume is ready to be subscribed to.
		/// </summary>
		public virtual void Apply() { }
		/// <summary>
		/// Removes these settings. Only called when selected FogVolume is invalid.
		/// </summary>
		public virtual void Clear() { }

		/// <summary>
		/// No-op by default; derived settings override it.
		/// </summary>
		public virtual void CopyCurrentSettings() { }

		/// <summary>
		/// Lets settings be tested as a bool the way Unity objects are, where true means non-null.
		/// </summary>
		public static implicit operator bool(FXSettings exists) => exists != null;
	}
}
