using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.Utils;
using System;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  [System.Serializable]
  public class TriggerBhv : MonoBehaviour, ITriggerStateChange
  {
    [SerializeField]
    [Tooltip("Sorted from lowest to highest if there are multiple triggers")]
    int m_TriggerOrder;
    /// <summary>
    /// Only settable through SetTriggerState or LoadTriggerState, so subclasses can hook both the
    /// live and the loaded path.
    /// </summary>
    public TriggerState TriggerState { get; private set; } //do not set to public, make a function for triggerManager
    /// <summary>
    /// Records whether this trigger hid the minimap, so only that trigger restores it on
    /// completion.
    /// </summary>
    protected bool m_hidMinimap = false;
    public int TriggerOrder => m_TriggerOrder;

    /// <summary>
    /// Call order is Execute, then OnExecuteComplete, then OnLeave; IsExecuting returning true
    /// holds the sequence between the first two.
    /// </summary>
    public virtual bool GetCanExecute()
    {
      return true;
    }


    //called first
    public virtual void Execute()
    {
      
    }

    //called second
    public virtual void OnExecuteComplete()
    {
      //activate stuff here like stores
    }

    //called last
    public virtual void OnLeave()
    {

    }

    public virtual bool IsExecuting()
    {
      return false;
    }


    public virtual void SetTriggerState(TriggerState triggerState)
    {
      TriggerState = triggerState;
    }

    public virtual void LoadTriggerState(TriggerState triggerState)
    {
      TriggerState = triggerState;
    }

    // Use this to set blocking triggers of driving on the map natively instead of through save data where each trigger is loaded and we set it as it.
    // ex: lootables are already handled this way dirtily on tile node init by the curve random t-snap hack I put in.
    // but some like stores lowkey need this
    //also confirms the TriggerState check we do in game triggerMgr is fine.
    public virtual bool BlockMovementBeforeExecute()
    {
      return false;
    }
  }
}
