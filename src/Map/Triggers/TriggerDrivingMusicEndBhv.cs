/*
 * Presentation trigger that runs the base behaviour for the collider and then raises the
 * end-driving-music event.
 */
using Assets.Code.Audio.Events;
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  public class TriggerDrivingMusicEndBhv : TriggerPresentationBhv
  {
    public override void Execute(Collider collider)
    {
      base.Execute(collider);
      EventEndDrivingMusic.Trigger();
    }
  }
}
