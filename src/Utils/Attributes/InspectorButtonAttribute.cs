/*
 * Property attribute naming a button's text and the function to call, allowed several times on one
 * field.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class InspectorButtonAttribute : PropertyAttribute
    {
        public String Text { get; private set; }
        public String FunctionToCall { get; private set; }

        public InspectorButtonAttribute(String text, String functionToCall)
        {
            Text = text;
            FunctionToCall = functionToCall;
            // Unity draws property attributes in ascending order, so 1 places this after
            // attributes left at the default 0.
            order = 1;
        }
    }
}
