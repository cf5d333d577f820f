using Assets.Code.Map.Generation;
using Assets.Code.Utils;
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game.Camera {
    public class RoadTileDollyCameraBhv : MonoBehaviour, IOnTileRoadPlaced {
        private bool m_IsInitialize;
        private TileRoadBhv m_MyTileRoadBhv;
        private CinemachineTrackedDolly m_CinemachineTrackedDolly;

        /// <summary>
        /// Caches the tracked dolly from the virtual camera once; later calls return at once.
        /// </summary>
        private void Initialize() {
            if ( m_IsInitialize ) {
                return;
            }

            CinemachineVirtualCamera cinemachineVirtualCamera = GetComponent<CinemachineVirtualCamera>();
            m_CinemachineTrackedDolly = cinemachineVirtualCamera.GetCinemachineComponent<CinemachineTrackedDolly>();

            m_IsInitialize = true;
        }

        private void OnEnable() {
            Initialize();
            Evaluate();

            // When we enter a game mode the cameras are set to the default world,
            // so skip a blend. There are some other side effects, but the logic seems sound.
            if ( Singleton<GameModeMgr>.HasInstance() &&
                        Singleton<GameModeMgr>.Instance.IsEnteringState() &&
                        m_CinemachineTrackedDolly != null ) {
                // Entering a game mode resets cameras to the default world, so the blend is
                // skipped.
                Utils.CinemachineHelperUtil.SkipCameraBlend( m_CinemachineTrackedDolly.VirtualCamera );
            }
        }

        /// <summary>
        /// Called with the tile this camera belongs to; the tile is stored before Evaluate so it
        /// can be read.
        /// </summary>
        public void OnTileRoadPlaced( TileRoadBhv tileRoadBhv ) {
            Initialize();
            m_MyTileRoadBhv = tileRoadBhv;
            if ( !m_IsInitialize ) {
                return;
            }

            Evaluate();
        }

        private void Evaluate() {
            // Leaves the offset alone until the dolly, its path and an attached road tile are all
            // present.
            if ( m_CinemachineTrackedDolly == null || m_CinemachineTrackedDolly.m_Path == null || m_MyTileRoadBhv == null || !m_MyTileRoadBhv.IsAttached() ) {
                return;
            }

            // Are we facing towards the other end of the road?
            Vector3 startPos = m_CinemachineTrackedDolly.m_Path.EvaluatePositionAtUnit( 0, CinemachinePathBase.PositionUnits.Normalized );
            Vector3 endPos = m_CinemachineTrackedDolly.m_Path.EvaluatePositionAtUnit( 1, CinemachinePathBase.PositionUnits.Normalized );

            Vector3 dollyDir = ( endPos - startPos ).normalized;
            // The path counts as facing the road when it runs toward world negative z; a path at
            // right angles to z gives a dot of 0 and counts as not facing.
            bool directionFacingTowardsRoad = Vector3.Dot( dollyDir, Vector3.forward ) < 0;

            // Keeps the offset's magnitude and sets only its sign. Example: an offset of -2
            // becomes 2 for a path toward -z and stays -2 for one toward +z.
            m_CinemachineTrackedDolly.m_AutoDolly.m_PositionOffset = Mathf.Abs( m_CinemachineTrackedDolly.m_AutoDolly.m_PositionOffset ) * ( ( directionFacingTowardsRoad ) ? 1 : -1 );
        }
    }
}
