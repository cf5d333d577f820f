// Stand-in for Unity.Addressables: the exceptions a failed operation reports.
using System;

namespace UnityEngine.ResourceManagement.Exceptions
{
    public class OperationException : Exception
    {
        public OperationException(string message, Exception innerException = null) : base(message, innerException) { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }
        public InvalidKeyException(object key, Type type) : base($"No location for the key '{key}' with type {type?.Name ?? "any"}.")
        {
            Key = key;
            Type = type;
        }
    }
}
