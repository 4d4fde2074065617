using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Utilities;

/// <summary>
/// Contract resolver that lets deserialization set properties whose setters are private.
/// </summary>
public class JsonPrivateResolver : DefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);
        if (!property.Writable && member is PropertyInfo propertyInfo)
        {
            property.Writable = propertyInfo.GetSetMethod(true) != null;
        }

        return property;
    }
}
