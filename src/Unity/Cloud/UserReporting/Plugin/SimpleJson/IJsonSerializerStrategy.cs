using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Unity.Cloud.UserReporting.Plugin.SimpleJson
{
    [GeneratedCode("simple-json", "1.0.0")]
    public interface IJsonSerializerStrategy
    {
        bool TrySerializeNonPrimitiveObject(object input, out object output);

        object DeserializeObject(object value, Type type);
    }
}
