//-----------------------------------------------------------------------------
// Description: By doing a series of raytraces from points on the ground, attached to the horse,
// we orient the horse to the terrain visually.
using UnityEngine;

using Assets.Code.Utils;
using Assets.Code.Math;
using Assets.Code.Map;
using Assets.Code.Map.Generation;

namespace Assets.Code.Game.StageCoach
{
    public class HorseBhv:MonoBehaviour
    {
        /// <summary>
        /// The three ray origin transforms are read in Awake, in every raycast and in OnDrawGizmos,
        /// so all three must be assigned in the inspector.
        /// </summary>
        [SerializeField] private Transform m_rayPosFrontL = null;
        [SerializeField] private Transform m_rayPosFrontR = null;
        [SerializeField] private Transform m_rayPosBack = null;
        /// <summary>
        /// This is the length of each downward cast, which starts 5 units above its origin. With
        /// the default of 5, the ray ends level with the origin, so ground below an origin point is
        /// not found.
        /// </summary>
        [SerializeField] private float m_raycastRange = 5.0f;
        [SerializeField] private Animator m_animator = null;
    
        /// <summary>
        /// Rates are per second and are multiplied by Time.fixedDeltaTime on each call. With 180
        /// degrees/s and a 0.02 s step, tilt changes at most 3.6 degrees per call. With 15 units/s,
        /// height changes at most 0.3 units per call.
        /// </summary>
        [SerializeField] private float m_tiltSpd = 180f;
        [SerializeField] private float m_elevationChangeSpd = 15f;
        [SerializeField] private bool m_showGizmoText = false;

        private static readonly int s_SpeedAnimParam = Animator.StringToHash("Speed");
        private static readonly int s_TurnSpeedAnimParam = Animator.StringToHash("TurnSpeed");
        
        /// <summary>
        /// These are the last ground contact points. Awake seeds them with the origin positions,
        /// and they keep their old values whenever an update fails. GetPosition, GetUp and the
        /// gizmos read them.
        /// </summary>
        private Vector3 m_rayCollisionFrontL = default;
        private Vector3 m_rayCollisionFrontR = default;
        private Vector3 m_rayCollisionBack = default;
    
        private int m_raycastLayerMask = default;

        /// <summary>
        /// This is a shared buffer for RaycastNonAlloc. Only the first two hits Unity reports for a
        /// ray are kept and compared.
        /// </summary>
        private readonly RaycastHit[] _hisRaycastHits = new RaycastHit[2];

        private void Awake()
        {
            m_raycastLayerMask = LayerMask.GetMask("Default");
            m_rayCollisionFrontL = m_rayPosFrontL.position;
            m_rayCollisionFrontR = m_rayPosFrontR.position;
            m_rayCollisionBack = m_rayPosBack.position;
            // Starts the animator at a normalized time drawn from RandomContainer's AESTHETIC
            // source, so separate horses begin at differing points of their animation.
            m_animator.Play(0, -1, Math.RandomContainer.GetValue(RandomIdentifier.AESTHETIC));
        }


        /// <summary>
        /// Eases the horse toward the ground under its three ray origins. It returns true only when
        /// all three downward casts hit. On any miss it returns false and leaves the transform and
        /// the stored hit points as they were. Each call moves at most one fixed-step's worth of
        /// tilt and height, so it is paced for one call per physics step.
        /// </summary>
        public bool UpdatePositionAndTilt()
        {
            bool b_updatedRaycast = false;
            RaycastHit raycastHitFL;
            RaycastHit raycastHitFR;
            RaycastHit raycastHitBack;
            // The && chain stops at the first miss. Later origins are then not cast, and only the
            // first failing origin logs an error.
            if (UpdateRaycast(m_rayPosFrontL, out raycastHitFL) && 
                UpdateRaycast(m_rayPosFrontR, out raycastHitFR) &&
                UpdateRaycast(m_rayPosBack, out raycastHitBack))
            {
                m_rayCollisionFrontL = raycastHitFL.point;
                m_rayCollisionFrontR = raycastHitFR.point;
                m_rayCollisionBack = raycastHitBack.point;

                //position
                 Vector3 rayFront = (m_rayCollisionFrontL + m_rayCollisionFrontR) * 0.5f;
                 // The back hit weighs half and each front hit a quarter. For example, with
                 // front-left y 1, front-right y 3 and back y 0, the front midpoint is 2 and the
                 // target height is 1.
                 Vector3 averageAllHits = (rayFront + m_rayCollisionBack) * 0.5f;

                 //up direction
                 var stageCoachForwardDir = rayFront - m_rayCollisionBack;
                 // Forward is flattened onto XZ, turned with GetNegPerp and lifted back with y 0.
                 // The resulting side axis is always level.
                 var horseRightDir = Vector2Utils.ToX0Y(stageCoachForwardDir.ToXZ().GetNegPerp());
                 Vector3 leftRightVector = rayFront - m_rayCollisionBack;
                 // leftRightVector is the same front-minus-back line as stageCoachForwardDir.
                 // Crossing it with the level side axis gives a normal that follows only the pitch
                 // of that line. A height difference between the two front hits does not change
                 // it.
                 Vector3 horsePlaneNormal = Vector3Utils.Cross(leftRightVector, horseRightDir);

                Transform t = transform;
                Quaternion r = t.rotation;
                // This is a world-space delta from the current up to the new normal. It is applied
                // by pre-multiplying at the finalRotation step.
                Quaternion tilt = Quaternion.FromToRotation(t.up, horsePlaneNormal);

                tilt.ToAngleAxis(out float angle, out Vector3 axis);
               
                
                // Only rotations larger than one step are rebuilt. Smaller ones keep the exact
                // FromToRotation so the horse settles without overshoot.
                if (Math.MathUtils.AbsCopy(angle) > m_tiltSpd * Time.fixedDeltaTime)
                {
                    angle = Math.MathUtils.ClampCopy(angle, -m_tiltSpd * Time.fixedDeltaTime, m_tiltSpd * Time.fixedDeltaTime);
                    tilt = Quaternion.AngleAxis(angle, axis);
                }

            
                Quaternion finalRotation = tilt * r;
                Vector3 p = t.position;
                // Only y is adjusted, toward the weighted hit average and capped per call. X and z
                // stay wherever other code put them.
                float elevationDiff = averageAllHits.y - p.y;
                elevationDiff = Math.MathUtils.ClampCopy(elevationDiff, -m_elevationChangeSpd * Time.fixedDeltaTime, m_elevationChangeSpd * Time.fixedDeltaTime);
                p.y += elevationDiff;
                t.SetPositionAndRotation(p, finalRotation);
                b_updatedRaycast = true;
            }
            return b_updatedRaycast;
        }
    
        private bool UpdateRaycast(Transform raycastOrigin,  out RaycastHit raycastHit)
        {
        
            // The ray starts 5 units above the origin, so ground slightly above the origin point
            // is still found.
            var farAboveOrigin = raycastOrigin.position + Vector3.up * 5f;

            raycastHit = default;
            // Only colliders on the Default layer are tested.
            int hits = UnityEngine.Physics.RaycastNonAlloc(farAboveOrigin, Vector3.down, _hisRaycastHits, m_raycastRange, m_raycastLayerMask);

            if (hits > 0)
            {
                // The hit order from RaycastNonAlloc is not relied on. The loop keeps the smallest
                // distance, which is the highest surface under the origin.
                raycastHit = _hisRaycastHits[0];

                float dist = raycastHit.distance;
                for (int i = 1; i < hits; i++)
                {
                    if (_hisRaycastHits[i].distance < dist)
                    {
                        raycastHit = _hisRaycastHits[i];
                        dist = raycastHit.distance;
                        continue;
                    }
                }
                return true;
            }

            // The tile lookup uses the horse's own position, not the ray origin that missed.
            Debug.LogError($"Horse went offworld. Couldn't raycast from position {raycastOrigin.position}, This may be due to a road tile called {GetTileNameAtPosition(transform.position)} having misaligned Ground Colliders");
            return false;
        }

        /// <summary>
        /// Returns "Unknown" when there is no map manager instance or map, and "&lt;No Tile
        /// Found&gt;" when the cell at the position holds no grid object.
        /// </summary>
        private string GetTileNameAtPosition(Vector3 position)
        {
            if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) &&
                SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMap() != null)
            {
                MapObject gridObject = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMap().GetGridRef()
                    .GetCell(position)
                    .GetGridObject();
                if (gridObject != null)
                {
                    return gridObject.GetGameObjectName();
                }

                return "<No Tile Found>";
            }
 
            return "Unknown";
        }

        public void SetSpeedRatio(float spdRatio)
        {
            m_animator.SetFloat(s_SpeedAnimParam, spdRatio);
        }

        public void SetTurnSpdRatio(float turnSpdRatio)
        {
            m_animator.SetFloat(s_TurnSpeedAnimParam, turnSpdRatio);
        }

        private Vector3 GetPosition()
        {
            // This is an equal-weight centroid. For hit heights of 1, 3 and 0 it gives 4/3, not
            // the 1 used as the movement target.
            return (m_rayCollisionFrontL + m_rayCollisionFrontR + m_rayCollisionBack) / 3f;
        }

        public Vector3 GetUp()
        {
            // This is the plane through all three hits. If the hits are collinear, the cross
            // product is near zero and Normalize yields a zero vector.
            Vector3 planeDir = Vector3Utils.Cross(m_rayCollisionFrontL - m_rayCollisionBack, m_rayCollisionFrontR - m_rayCollisionBack);
            planeDir.Normalize();
            return planeDir;
        }

        /// <summary>
        /// Runs in the editor even outside play mode, so the stored points may still be the Awake
        /// seeds.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(m_rayPosFrontL.position, 0.25f);
            Gizmos.DrawWireSphere(m_rayPosFrontR.position, 0.25f);
            Gizmos.DrawWireSphere(m_rayPosBack.position, 0.25f);
            
            GizmoUtils.DrawArrow(GetPosition(), GetUp() * 5f, Color.cyan);

            if (m_showGizmoText)
            {
                GizmoUtils.DrawText(GetPosition() + Vector3.down, "Spd : " + m_animator.GetFloat("Speed").ToString(), Color.red);
                // Turn speed is floored to two decimals: 0.457 shows as 0.45, and -0.451 shows as
                // -0.46.
                GizmoUtils.DrawText(GetPosition() + Vector3.down*2f, "Turn : " + (Mathf.Floor(m_animator.GetFloat("TurnSpeed")*100f) / 100f).ToString(), Color.red);
            }
        }
    }
}
