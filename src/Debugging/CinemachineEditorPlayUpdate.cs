using Cinemachine;
using UnityEngine;

namespace Assets.Code.Debugging
{
	/// <summary>
	/// CinemachineBrain in Play Mode does not update the virtual cameras.
	/// Attach this on the Cameras gameobject where CinemachineBrain is.
	/// </summary>
	[RequireComponent(typeof(CinemachineBrain))]
	public class CinemachineEditorPlayUpdate : MonoBehaviour
	{
#if UNITY_EDITOR
		#region publics and properties

		private CinemachineBrain m_cinemachineBrain;

		#endregion

		#region unity lifecycle


		private void OnDrawGizmos()
		{
			if(m_cinemachineBrain == null)
			{
				m_cinemachineBrain = GetComponent<CinemachineBrain>();
			}
			if(m_cinemachineBrain != null && !UnityEditor.EditorApplication.isPlaying)
			{
				m_cinemachineBrain.ManualUpdate();
			}
		}

		#endregion
#endif
	}
}
