// Stands in for the Json.Schema.DataGeneration package: makes a random JSON instance that validates
// against a JsonSchema.Net schema.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Json.Schema.DataGeneration
{
    /// <summary>
    /// The outcome of GenerateData.
    /// </summary>
    public class GenerationResult
    {
        internal GenerationResult(JsonNode result)
        {
            Result = result;
        }

        /// <summary>
        /// The generated instance; null when no valid instance was found.
        /// </summary>
        public JsonNode Result { get; }
    }

    /// <summary>
    /// Data generation on a schema.
    /// </summary>
    public static class JsonSchemaExtensions
    {
        // Random choices (optional properties, oneOf branches, unique items) can miss the schema,
        // so candidates are checked and drawn again a bounded number of times.
        private const int MaxAttempts = 50;

        /// <summary>
        /// Draws random instances until one validates against the schema, formats included.
        /// Handles type, properties, required, items, enum, const, bounds, lengths, multipleOf,
        /// local $ref, allOf, anyOf, oneOf and the common string formats.
        /// </summary>
        public static GenerationResult GenerateData(this JsonSchema schema)
        {
            JsonNode root = JsonSerializer.SerializeToNode(schema);
            Generator generator = new Generator(root);
            EvaluationOptions options = new EvaluationOptions { RequireFormatValidation = true };
            for (int i = 0; i < MaxAttempts; i++)
            {
                JsonNode candidate = generator.Generate(root, 0);
                if (schema.Evaluate(candidate, options).IsValid)
                {
                    return new GenerationResult(candidate);
                }
            }
            // This stub signals failure only by a null Result after MaxAttempts rejected draws,
            // with no message, while the real library's GenerationResult also carries a success
            // flag and an error message that explains the failure.
            return new GenerationResult(null);
        }

        private class Generator
        {
            private const int MaxDepth = 16;
            private readonly JsonNode m_root;
            private readonly Random m_random = new Random();

            public Generator(JsonNode root)
            {
                m_root = root;
            }

            public JsonNode Generate(JsonNode schemaNode, int depth)
            {
                if (schemaNode is JsonValue boolSchema)
                {
                    // "true" allows anything; "false" allows nothing, which evaluation then reports.
                    return boolSchema.GetValue<bool>() ? JsonValue.Create("x") : null;
                }
                JsonObject schema = Flatten((JsonObject)schemaNode, depth);
                if (schema.TryGetPropertyValue("const", out JsonNode constant))
                {
                    return constant?.DeepClone();
                }
                if (schema["enum"] is JsonArray choices && choices.Count > 0)
                {
                    return choices[m_random.Next(choices.Count)]?.DeepClone();
                }
                switch (PickType(schema))
                {
                    case "object":
                        return MakeObject(schema, depth);
                    case "array":
                        return MakeArray(schema, depth);
                    case "integer":
                        return JsonValue.Create((long)Math.Round(MakeNumber(schema, true)));
                    case "number":
                        return JsonValue.Create(MakeNumber(schema, false));
                    case "boolean":
                        return JsonValue.Create(m_random.Next(2) == 0);
                    case "null":
                        return null;
                    default:
                        return JsonValue.Create(MakeString(schema));
                }
            }

            /// <summary>
            /// Folds $ref, allOf and one picked branch of anyOf/oneOf into a single schema object.
            /// </summary>
            private JsonObject Flatten(JsonObject schema, int depth)
            {
                JsonObject merged = new JsonObject();
                Merge(merged, schema, depth);
                return merged;
            }

            private void Merge(JsonObject target, JsonObject schema, int depth)
            {
                if (depth > MaxDepth)
                {
                    return;
                }
                foreach (KeyValuePair<string, JsonNode> keyword in schema)
                {
                    switch (keyword.Key)
                    {
                        case "$ref":
                            Merge(target, Resolve(keyword.Value.GetValue<string>()), depth + 1);
                            break;
                        case "allOf":
                            foreach (JsonNode part in keyword.Value.AsArray())
                            {
                                Merge(target, part.AsObject(), depth + 1);
                            }
                            break;
                        case "anyOf":
                        case "oneOf":
                            JsonArray branches = keyword.Value.AsArray();
                            Merge(target, branches[m_random.Next(branches.Count)].AsObject(), depth + 1);
                            break;
                        case "properties":
                            JsonObject properties = target["properties"] as JsonObject ?? new JsonObject();
                            foreach (KeyValuePair<string, JsonNode> property in keyword.Value.AsObject())
                            {
                                properties[property.Key] = property.Value?.DeepClone();
                            }
                            target["properties"] = properties;
                            break;
                        case "required":
                            JsonArray required = target["required"] as JsonArray ?? new JsonArray();
                            foreach (JsonNode name in keyword.Value.AsArray())
                            {
                                required.Add(name.GetValue<string>());
                            }
                            target["required"] = required;
                            break;
                        default:
                            target[keyword.Key] = keyword.Value?.DeepClone();
                            break;
                    }
                }
            }

            private JsonObject Resolve(string reference)
            {
                if (!reference.StartsWith("#"))
                {
                    throw new NotSupportedException("Only local references are supported: " + reference);
                }
                JsonNode node = m_root;
                foreach (string token in reference.Substring(1).Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    node = node[Uri.UnescapeDataString(token).Replace("~1", "/").Replace("~0", "~")];
                }
                return node.AsObject();
            }

            private string PickType(JsonObject schema)
            {
                JsonNode type = schema["type"];
                if (type is JsonArray types)
                {
                    return types[m_random.Next(types.Count)].GetValue<string>();
                }
                if (type != null)
                {
                    return type.GetValue<string>();
                }
                if (schema.ContainsKey("properties") || schema.ContainsKey("required"))
                {
                    return "object";
                }
                if (schema.ContainsKey("items") || schema.ContainsKey("prefixItems"))
                {
                    return "array";
                }
                return (schema.ContainsKey("minimum") || schema.ContainsKey("maximum")) ? "number" : "string";
            }

            private JsonObject MakeObject(JsonObject schema, int depth)
            {
                JsonObject result = new JsonObject();
                JsonObject properties = schema["properties"] as JsonObject ?? new JsonObject();
                HashSet<string> required = new HashSet<string>(
                    (schema["required"] as JsonArray ?? new JsonArray()).Select(n => n.GetValue<string>()));
                int minProperties = (int)GetNumber(schema, "minProperties", 0);
                foreach (KeyValuePair<string, JsonNode> property in properties)
                {
                    // Optional properties come in about half the time, so both shapes get published.
                    if (required.Contains(property.Key) || result.Count < minProperties || m_random.Next(2) == 0)
                    {
                        result[property.Key] = Generate(property.Value, depth + 1);
                    }
                }
                foreach (string name in required.Where(n => !result.ContainsKey(n)))
                {
                    result[name] = JsonValue.Create(MakeString(new JsonObject()));
                }
                return result;
            }

            private JsonArray MakeArray(JsonObject schema, int depth)
            {
                JsonArray result = new JsonArray();
                // "prefixItems" (or an "items" array in older drafts) fixes the leading items.
                JsonArray prefix = schema["prefixItems"] as JsonArray;
                JsonNode items = schema["items"];
                if (prefix == null && items is JsonArray tuple)
                {
                    prefix = tuple;
                    items = schema["additionalItems"];
                }
                int min = (int)GetNumber(schema, "minItems", 0);
                int max = (int)Math.Min(GetNumber(schema, "maxItems", min + 3), min + 3);
                int count = Math.Max(m_random.Next(min, max + 1), (prefix != null) ? Math.Min(prefix.Count, max) : 0);
                for (int i = 0; i < count; i++)
                {
                    JsonNode itemSchema = (prefix != null && i < prefix.Count) ? prefix[i] : items;
                    result.Add(itemSchema == null ? JsonValue.Create(i) : Generate(itemSchema, depth + 1));
                }
                return result;
            }

            private double MakeNumber(JsonObject schema, bool integer)
            {
                double step = integer ? 1 : 0.01;
                double min = Math.Max(GetNumber(schema, "minimum", -1000), GetNumber(schema, "exclusiveMinimum", double.MinValue) + step);
                double max = Math.Min(GetNumber(schema, "maximum", min + 1000), GetNumber(schema, "exclusiveMaximum", double.MaxValue) - step);
                double value = min + m_random.NextDouble() * Math.Max(0, max - min);
                double multipleOf = GetNumber(schema, "multipleOf", integer ? 1 : 0);
                if (multipleOf > 0)
                {
                    value = Math.Ceiling(min / multipleOf) * multipleOf
                        + multipleOf * m_random.Next((int)Math.Min(int.MaxValue - 1, Math.Max(0, (max - min) / multipleOf)) + 1);
                    value = Math.Min(value, Math.Floor(max / multipleOf) * multipleOf);
                }
                return integer ? Math.Round(value) : Math.Round(value, 2);
            }

            private string MakeString(JsonObject schema)
            {
                int n = m_random.Next(100000);
                switch (schema["format"]?.GetValue<string>())
                {
                    case "date-time":
                        return DateTime.UtcNow.AddSeconds(-n).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                    case "date":
                        return DateTime.UtcNow.AddDays(-(n % 3650)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    case "time":
                        return TimeSpan.FromSeconds(n % 86400).ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture) + "Z";
                    case "email":
                        return "user" + n + "@example.com";
                    case "uuid":
                        return Guid.NewGuid().ToString();
                    case "uri":
                    case "uri-reference":
                    case "iri":
                        return "https://example.com/item/" + n;
                    case "hostname":
                        return "host" + n + ".example.com";
                    case "ipv4":
                        return string.Join(".", Enumerable.Range(0, 4).Select(i => m_random.Next(1, 255)));
                    case "ipv6":
                        return "2001:db8::" + (n % 65535).ToString("x");
                }
                int minLength = (int)GetNumber(schema, "minLength", 1);
                int maxLength = (int)Math.Min(GetNumber(schema, "maxLength", minLength + 10), minLength + 10);
                char[] text = new char[m_random.Next(minLength, maxLength + 1)];
                for (int i = 0; i < text.Length; i++)
                {
                    text[i] = (char)('a' + m_random.Next(26));
                }
                return new string(text);
            }

            private static double GetNumber(JsonObject schema, string keyword, double fallback)
            {
                // Draft 4 writes exclusiveMinimum/Maximum as booleans; those carry no bound here.
                JsonNode value = schema[keyword];
                return (value is JsonValue number && number.GetValueKind() == JsonValueKind.Number) ? number.GetValue<double>() : fallback;
            }
        }
    }
}
