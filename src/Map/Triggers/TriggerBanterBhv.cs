/*
 * Chooses a banter when the trigger executes. If RunManager reports a banter tick trigger,
 * banter-type affinity tick triggers are rolled into a list and processed down to at most one,
 * which is selected if it is returned. Otherwise the next act-out in the banter queue is selected.
 * On either path the run's banter count is incremented, with the flag saying which path was taken.
 */
using Assets.Code.Affinity;
using Assets.Code.ActOut;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.Utils;
using RedExternal;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  [System.Serializable]
  public class TriggerBanterBhv : TriggerBhv
  {
    public override void Execute()
    {
      bool isBanterTickTrigger = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetIsBanterTickTrigger();

      RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, string.Format("Banter: isBanterTickTrigger - {0}", isBanterTickTrigger), null);

      if (isBanterTickTrigger)
      {
        List<AffinityTickTriggerInstance> unprocessedTickTriggers = new List<AffinityTickTriggerInstance>();

        SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.RollTickTriggers(AffinityTickTriggerType.BANTER, unprocessedTickTriggers);

        AffinityTickTriggerInstance selectedTickTrigger = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.ProcessTickTriggers(unprocessedTickTriggers);

        if (selectedTickTrigger != null)
        {
          SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.SelectTickTrigger(selectedTickTrigger);
        }
      }
      else
      {
        SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.SelectNextActOut(ActOutQueueType.BANTER);
      }

      SingletonMonoBehaviour<RunBhv>.Instance.RunManager.IncrementBanterCount(isBanterTickTrigger);
    }
    /// <summary>
    /// Leaving this trigger has nothing to undo.
    /// </summary>
    public override void OnLeave()
    {
    }
  }
}
