/*
 * Decides which distance-faded lights are within range of the main camera and tells them to fade
 * in or out. Lights register in a static dictionary keyed by instance ID, and any registration
 * change marks the cached job data dirty so it is rebuilt from the dictionary. Update alternates
 * between scheduling a parallel job that compares each light's squared camera distance with its
 * fade-in distance and, once that job completes, applying visibility changes back to the lights. A
 * frame that schedules the job returns immediately, so results arrive on a later frame.
 */
namespace Assets.Code.Rendering.Lighting
{
    using System.Collections;
    using System.Collections.Generic;
    using Assets.Code.Utils;
    using Unity.Collections;
    using Unity.Jobs;
    using UnityEngine;

    [ExecuteAlways]
    public class LightFadeSingleton : SingletonMonoBehaviour<LightFadeSingleton>
    {
        /// <summary>
        /// Per-light job input: position and fade-in distance are snapshotted when the array is
        /// rebuilt, so later light movement is not seen until the next rebuild; IsVisible is the
        /// job's output.
        /// </summary>
        public struct LightData
        {
            [ReadOnly]
            public Vector3 Position;
            [ReadOnly]
            public float Distance;
            [ReadOnly]
            public int InstanceId;
            public bool IsVisible;

            public LightData(Vector3 position, float distance, int instanceId)
            {
                Position = position;
                Distance = distance;
                InstanceId = instanceId;
                IsVisible = false;
            }
        }

        public struct CalculateLightFadeJob : IJobParallelFor
        {
            private Vector3 m_CameraPosition;
            private NativeArray<LightData> m_LightDatas;

            public CalculateLightFadeJob(Vector3 cameraPosition, NativeArray<LightData> lightDatas)
            {
                m_CameraPosition = cameraPosition;
                m_LightDatas = lightDatas;
            }

            public void Execute(int index)
            {
                //Calculate light is within distance
                var offset = m_LightDatas[index].Position - m_CameraPosition;
                var distanceSqr = offset.sqrMagnitude;
                // The struct is copied out, changed and written back because NativeArray indexers
                // return copies.
                var lightData = m_LightDatas[index];
                // Compares squared values to avoid a square root. For example, a fade distance of
                // 75 gives 5625, while a light offset by (60, 0, 80) gives 10000, so that light is
                // not visible.
                lightData.IsVisible = distanceSqr <= m_LightDatas[index].Distance * m_LightDatas[index].Distance;
                m_LightDatas[index] = lightData;
            }
        }

        private static LightFadeSingleton m_Instance;
        //Cache searching light data
        private static Dictionary<int, LightFadeBhv> s_Lights = new Dictionary<int, LightFadeBhv>();
        /// <summary>
        /// Set by register and deregister so Update rebuilds the native array before the next
        /// schedule.
        /// </summary>
        private static bool s_IsLightDataDirty = false;

        private bool m_AreJobsRunning = false;
        private NativeArray<LightData> m_JobLightData;
        private CalculateLightFadeJob m_FadeJob;
        private JobHandle m_RatingJobHandle;

        #region Debug
        [Space]
        [SerializeField]
        private bool m_AlwaysDrawGizmos;
        #endregion


        #region UnityBehaviour
        private void Update()
        {
            if (Camera.main == null)
            {
                return;
            }

            if (!m_AreJobsRunning && s_Lights.Count > 0)
            {
                //Light data changed, rebuild source data
                if (s_IsLightDataDirty)
                {
                    if (m_JobLightData.IsCreated)
                    {
                        m_JobLightData.Dispose();
                    }

                    // Uses a persistent allocation because the array lives across frames until it
                    // is replaced or disposed in OnDestroy.
                    m_JobLightData = new NativeArray<LightData>(s_Lights.Count, Allocator.Persistent);
                    var i = 0;
                    foreach (var light in s_Lights)
                    {
                        m_JobLightData[i] = new LightData(light.Value.transform.position, light.Value.FadeInDistance, light.Key);
                        i++;
                    }
                }

                //Setup per frame job
                var camera = Camera.main;
                m_FadeJob = new CalculateLightFadeJob(camera.transform.position, m_JobLightData);
                // A batch size of 8 hands worker threads eight lights at a time.
                m_RatingJobHandle = m_FadeJob.Schedule(s_Lights.Count, 8);
                m_AreJobsRunning = true;
                return;
            }

            if (m_RatingJobHandle.IsCompleted)
            {
                //Jobs done, send changes (visibility / distance rating) to corresponded shadow caster
                m_RatingJobHandle.Complete();
                //Process changes
                for (var i = m_JobLightData.Length - 1; i > -1; i--)
                {
                    //Light data could be removed per frame
                    LightFadeBhv light;
                    // Entries deregistered while the job ran are skipped, because their IDs are no
                    // longer in the dictionary.
                    if (!s_Lights.TryGetValue(m_JobLightData[i].InstanceId, out light))
                        continue;

                    //Light visibility unchanged
                    if (light.IsVisible == m_JobLightData[i].IsVisible)
                        continue;

                    // Only lights whose visibility changed get a call, so a fade is not restarted
                    // every frame.
                    if (m_JobLightData[i].IsVisible)
                        light.FadeIn();
                    else
                        light.FadeOut();
                }
                m_AreJobsRunning = false;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The job is completed before the array is disposed, so no worker is still reading it.
            m_RatingJobHandle.Complete();
            if (m_JobLightData.IsCreated)
            {
                m_JobLightData.Dispose();
            }
        }

        private void OnDrawGizmos()
        {
            if (m_AlwaysDrawGizmos)
            {
                DrawGizmos();
            }
        }

        private void OnDrawGizmosSelected()
        {
            DrawGizmos();
        }

        private void DrawGizmos()
        {
            var gizmoColor = new Color(1.0f, 0.6f, 0.0f);
            foreach (var light in s_Lights)
            {
                //Verify active state in case of deleted outside of game
                if (!light.Value || !light.Value.transform)
                    continue;

                FXUtils.DrawRotatedWireSphere(light.Value.transform, 5.0f, gizmoColor); // Unit sphere
                FXUtils.DrawLabel(light.Value.transform, Vector3.zero, "Fade: {0}", light.Value.FadeProgress);
            }
        }
        #endregion

        #region StaticMethods
        public static void RegisterLight(LightFadeBhv light)
        {
            // Dictionary.Add throws if the same light registers twice without deregistering first.
            s_Lights.Add(light.GetInstanceID(), light);
            s_IsLightDataDirty = true;
        }

        public static void DeregisterLight(LightFadeBhv light)
        {
            // Removing a light that is not registered does nothing to the dictionary but still
            // marks the data dirty.
            s_Lights.Remove(light.GetInstanceID());
            s_IsLightDataDirty = true;
        }

        public ICollection GetLights()
        {
            // Returns the live values view of the static dictionary, not a copy.
            return s_Lights.Values;
        }
        #endregion
    }
}
