using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    #pragma warning disable 108 // Disable "CS0108 '{derivedDto}.ToJson()' hides inherited member '{dtoBase}.ToJson()'. Use the new keyword if hiding was intended." when an extension method extends a dto with toJson method.

    #pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public enum parameterTypes
    {
        [System.Runtime.Serialization.EnumMember(Value = @"string")]
        String = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"securestring")]
        Securestring = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"int")]
        Int = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"bool")]
        Bool = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"object")]
        Object = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"secureObject")]
        SecureObject = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"array")]
        Array = 6,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public enum ParameterTypes
    {
        [System.Runtime.Serialization.EnumMember(Value = @"string")]
        String = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"securestring")]
        Securestring = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"int")]
        Int = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"bool")]
        Bool = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"object")]
        Object = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"secureObject")]
        SecureObject = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"array")]
        Array = 6,
    }

    #pragma warning restore 1591
}
