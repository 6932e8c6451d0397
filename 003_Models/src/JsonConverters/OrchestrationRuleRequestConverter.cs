/*
 * Reads a polymorphic OrchestrationRule from JSON by buffering the object, reading its integer
 * "type" property, creating the matching subclass and filling it from the same JSON. Writing is
 * disabled, so Newtonsoft serializes rules with its default handling.
 */
using Allabex.AdministrationService.Orchestration.Models;
using Allabex.AdministrationService.Orchestration.Models.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Allabex.AdministrationService.Orchestration.JsonConverters;

/// <summary>
/// Конвертер JSON для полиморфной десериализации OrchestrationRule
/// </summary>
public class OrchestrationRuleRequestConverter : JsonConverter
{
    public override bool CanWrite => false;
    public override bool CanRead => true;

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(OrchestrationRule);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var jObject = JObject.Load(reader);
        var typeToken = jObject["type"];
            
        if (typeToken == null)
        {
            throw new JsonException("Type property is required");
        }

        // The type is read as the enum's integer, so 0 gives SqlCacheRestart, 1
        // SessionStorageRestart and 2 ApplicationRestartSsh; a name string such as
        // "SqlCacheAutoRecovery" cannot convert to int and throws.
        var type = typeToken.Value<int>();
        
        OrchestrationRule rule = (OrchestrationRuleType)type switch
        {
            OrchestrationRuleType.SqlCacheAutoRecovery => new SqlCacheRestart(),
            OrchestrationRuleType.SessionProtectionShutdown => new SessionStorageRestart(),
            OrchestrationRuleType.ApplicationAutoRecovery => new ApplicationRestartSsh(),
            _ => throw new JsonException($"Unknown rule type: {type}")
        };

        // Populate reads from a new reader over the buffered JObject, because Load has already
        // advanced the original reader past the object.
        serializer.Populate(jObject.CreateReader(), rule);
        return rule;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
