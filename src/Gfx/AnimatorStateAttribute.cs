/*
 * Property attribute with no data, used on the state name array in PlayVFXOnAnimatorStateBhv.
 */
using UnityEngine;

namespace Assets.Code.Gfx
{
  public class AnimatorStateAttribute : PropertyAttribute
  {
    public AnimatorStateAttribute()
    {
    }
  }
}
