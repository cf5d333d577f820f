/*
 * Singleton component exposing one public default Font field.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Gfx
{
  public class FontMgr : SingletonMonoBehaviour<FontMgr>
  {
    public Font m_default;
  }
}
