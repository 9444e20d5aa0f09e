/*
 * Converts JobCollection to and from a plain JSON array of jobs for System.Text.Json. Reading
 * walks the array token by token, deserializes each object as a Job and adds it, so duplicate Ids
 * throw from the collection. Writing emits the jobs in collection order, and a null collection is
 * written as JSON null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelviNex.BuildTool.Client.Contracts
{
    public class JobCollectionJsonConverter : JsonConverter<JobCollection>
    {
        public override JobCollection Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null: return null;
                case JsonTokenType.StartArray:
                    {
                        var collection = new JobCollection();
                        // Each StartObject is handed to the serializer, which leaves the reader on
                        // that object's EndObject. Array items that are not objects, such as a
                        // stray number or null, are skipped without error.
                        while (reader.Read())
                        {
                            switch (reader.TokenType)
                            {
                                case JsonTokenType.StartObject:
                                    var element = JsonSerializer.Deserialize<Job>(ref reader, options);
                                    collection.Add(element);
                                    continue;
                                case JsonTokenType.EndArray:
                                    return collection;
                            }
                        }
                        break;
                    }
            }
            // Reached for any top-level token other than null or an array, or when input ends
            // before the closing bracket.
            throw new JsonException();
        }

        public override void Write(Utf8JsonWriter writer, JobCollection value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            foreach (var element in value)
            {
                JsonSerializer.Serialize(writer, element, options);
            }

            writer.WriteEndArray();
        }
    }
}
