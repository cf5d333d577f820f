/*
 * Marks a serialized field with a function name, an optional Type and a flag, for a Unity property
 * drawer to read; this class itself only stores those values.
 */
using UnityEngine;
using System;

public class GeneratedDropDownMenuAttribute : PropertyAttribute
{
    public string FunctionName { get; private set; }
    public Boolean UseDefaultBehaviorIfEmpty { get; private set;  }

    public Type Type { get; private set;  }

    public GeneratedDropDownMenuAttribute(string functionName, bool useDefaultBehaviorIfEmpty = false)
    {
        FunctionName = functionName;
        UseDefaultBehaviorIfEmpty = useDefaultBehaviorIfEmpty;
    }

    /// <summary>
    /// Only this overload sets Type; the other constructor leaves it null.
    /// </summary>
    public GeneratedDropDownMenuAttribute(string functionName, Type type, bool useDefaultBehaviorIfEmpty = false)
    {
        FunctionName = functionName;
        Type = type;
        UseDefaultBehaviorIfEmpty = useDefaultBehaviorIfEmpty;
    }
}
