/*
 * Marker attribute with no members and no constructor arguments.
 */
using System;

namespace Assets.Code.Utils.Attributes
{
    public class AutoInitializeAttribute : Attribute
    {

    }
}
