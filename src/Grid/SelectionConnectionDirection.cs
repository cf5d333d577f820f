/*
 * Serializable wrapper holding a ConnectionDirection choice, defaulting to LEFT, with an implicit
 * conversion so a plain value can be assigned directly.
 */
using System;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Grid
{
  [Serializable]
  public class SelectionConnectionDirection : SelectionCustomEnum<ConnectionDirection>
  {
    public static implicit operator SelectionConnectionDirection( ConnectionDirection enumVal ) => new SelectionConnectionDirection( enumVal );
    public SelectionConnectionDirection() : base( ConnectionDirection.LEFT ) { }
    public SelectionConnectionDirection( ConnectionDirection dir ) : base ( dir ) { }
  }  
}
