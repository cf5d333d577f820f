/*
 * Each LateUpdate, writes how much the named virtual camera contributes to the brain's output into
 * a float parameter. The value is the blend weight when that camera is blending in, one minus it
 * when blending out, and 1 or 0 outside a blend.
 */
using Assets.Code.Data;
using Assets.Code.Tests;
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game.Camera {
    [RequireComponent( typeof( CinemachineBrain ) )]
    public class InjectCinemachineBlendBhv : MonoBehaviour, IMonobehaviourValidationTest {
        [SerializeField] private string m_CameraName;
        [SerializeField] private ScriptableFloatParameter m_Destination;

        private CinemachineBrain m_CinemachineBrain;

        private void Awake() {
            m_CinemachineBrain = GetComponent<CinemachineBrain>();
        }

        private void LateUpdate() {
            if ( string.IsNullOrEmpty( m_CameraName ) || m_Destination == null ) {
                return;
            }

            if ( m_CinemachineBrain.IsBlending ) {
                // Matched by camera name, so any camera with that name counts.
                if ( m_CinemachineBrain.ActiveBlend.CamB.Name == m_CameraName ) {
                    m_Destination.value = m_CinemachineBrain.ActiveBlend.BlendWeight;
                }
                else if ( m_CinemachineBrain.ActiveBlend.CamA.Name == m_CameraName ) {
                    // Example: blending away from the named camera at weight 0.3 writes 0.7.
                    m_Destination.value = 1 - m_CinemachineBrain.ActiveBlend.BlendWeight;
                }
                else {
                    // A blend between two other cameras counts as 0.
                    m_Destination.value = 0;
                }
            }
            else {
                m_Destination.value = ( m_CinemachineBrain.ActiveVirtualCamera.Name == m_CameraName ) ? 1 : 0;
            }
        }

        public void SerializedFieldValidationTest() {
        }
    }
}
