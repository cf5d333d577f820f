using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
  
  /// <summary>
  /// Marker only; it carries no data or behaviour.
  /// </summary>
  [DisallowMultipleComponent]
  //attaching this component to animator or script in (a chain of) child will mark it as a stream binding, e.g. animator attaching a sprinting script, allow you to change the script value to play a dancing vfx
  public class TimelineBindingMarker : UnityEngine.MonoBehaviour
  {

  }

}
