/*
 * Keeps the recycler it was spawned from so that Recycle can return the object to its pool; the
 * spawned flag makes Recycle do nothing before a spawn or after a recycle.
 */
using Assets.Code.CommonLogic.Pooling;
using UnityEngine;

namespace Assets.Code.Gfx
{
  [RequireComponent( typeof(PoolTagBhv) )]
  public class PooledObjectBhv : MonoBehaviour, IPoolableEvents<GameObject>
  {
    private IRecycler<GameObject> m_PoolRecycler;
    private bool                  m_Spawned = false;

    public void OnSpawned( IRecycler<GameObject> poolRecycler )
    {
      m_PoolRecycler = poolRecycler;
      m_Spawned = true;
    }

    public void OnRecycle()
    {
      m_Spawned = false;
    }

    public void Recycle()
    {
      if ( !m_Spawned )
        return;
      m_PoolRecycler.Recycle( gameObject );
    }
  }
}
