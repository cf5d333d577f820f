/*
 * Plays the boss-select timeline on execution. The fresh-game asset is chosen when the map starts
 * at a BOSS_SELECT node, and the default asset otherwise. This override replaces the base
 * presentation Execute without calling it.
 */
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Assets.Code.Utils;
using System;
using UnityEngine;
using UnityEngine.Playables;


namespace Assets.Code.Map.Triggers
{
  [System.Serializable]
  public class TriggerBossSelectTimelineBhv : TriggerPresentationBhv
  {
    [SerializeField]
    private PlayableDirector m_PlayableDirector;
    [SerializeField]
    private PlayableAsset m_FreshGameTimeline;
    [SerializeField]
    private PlayableAsset m_DefaultTimeline;

    public override void Execute(Collider other)
    {
      var mapMgr = SingletonMonoBehaviour<MapMgrBhv>.Instance;
      
      if (mapMgr.GetMap().GetStartNodeType() == NodeType.BOSS_SELECT)
      {
        m_PlayableDirector.playableAsset = m_FreshGameTimeline;
      }
      else
      {
        m_PlayableDirector.playableAsset = m_DefaultTimeline;
      }

      m_PlayableDirector.Play();
    }
  }
}
