/*
 * Base behaviour for spawned effects. Setup binds it to its SpawnVfxData and either an actor or a
 * team slot, then runs OnSpawn. Despawn routes removal back through that data so the record and
 * the object leave together. With no data, as after the parameterless Setup, it recycles or
 * destroys itself directly.
 */
using Assets.Code.Actor;
using Assets.Code.CommonLogic.Pooling;
using System.Collections;
using UnityEngine;

namespace Assets.Code.Gfx {
    public abstract class SpawnedVfxBhv : MonoBehaviour {
        /// <summary>
        /// A null actor means a slot spawn; the actor is also cleared after an actor despawn, so
        /// later calls take the slot path.
        /// </summary>
        protected bool IsRankLocked => m_Actor == null;

        protected ActorBhv m_Actor;
        protected bool m_IsDestroying;
        protected int m_TeamIndex;
        protected int m_TeamPosition;
        protected SpawnVfxData m_SpawnData;
        PoolTagBhv m_PoolTag;

        public void Setup(SpawnVfxData spawnVfxData, ActorBhv actor) {
            Setup_Internal(spawnVfxData);
            m_Actor = actor;
            OnSpawn();
        }

        public void Setup(SpawnVfxData spawnVfxData, int teamIndex, int teamPosition) {
            Setup_Internal(spawnVfxData);
            m_TeamIndex = teamIndex;
            m_TeamPosition = teamPosition;
            OnSpawn();
        }

        public void Setup() {
            Setup_Internal(null);
            OnSpawn();
        }

        public virtual IEnumerator PlayRemoveSequence() {
            yield break;
        }

        protected virtual void OnSpawn() { }

        /// <summary>
        /// m_IsDestroying is set first so the later OnDestroy does not despawn a second time.
        /// </summary>
        protected void Despawn(bool destroy) {
            m_IsDestroying = true;

            if(IsRankLocked) {
                m_SpawnData?.Despawn(m_TeamIndex, m_TeamPosition, destroy);
            } else {
                m_SpawnData?.Despawn(m_Actor, destroy);
                m_Actor = null;
            }

            if (m_SpawnData == null) {
                if (m_PoolTag != null) {
                    m_PoolTag.Recycle(gameObject);
                } else {
                    Destroy(this.gameObject);
                }
            }
        }

        public virtual void Play() {}

        void Setup_Internal(SpawnVfxData spawnVfxData) {
            m_SpawnData = spawnVfxData;
            m_PoolTag = GetComponent<PoolTagBhv>();
            m_IsDestroying = false;
        }

        /// <summary>
        /// An object destroyed outside Despawn still clears its record; passing destroy false keeps
        /// the data from running the remove sequence on an object already going away.
        /// </summary>
        void OnDestroy() {
            if (m_IsDestroying || m_SpawnData == null)
                return;

            Despawn(false);
            m_SpawnData = null;
        }
    }
}
