/*
 * Holds jobs keyed by their Id and converts them to and from JSON arrays. The KeyedCollection base
 * looks up and adds items through GetKeyForItem, so two jobs with the same Id cannot both be
 * added. The converter is attached by attribute, so System.Text.Json uses it wherever a
 * JobCollection appears, including the nested Tasks of each Job.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelviNex.BuildTool.Client.Contracts;

[CollectionDataContract]
[JsonConverter(typeof(JobCollectionJsonConverter))]
public class JobCollection : KeyedCollection<Guid, Job> {
    public JobCollection() { }

    public JobCollection(IEnumerable<Job> jobs) {
        // Passing null throws here rather than on enumeration. A duplicate Id among the jobs makes
        // Add throw.
        if (jobs == null) throw new ArgumentNullException(nameof(jobs));
        foreach (var job in jobs) {
            Add(job);
        }
    }

    #region KeyedCollection

    /// <summary>
    /// The key comes from the job's Id, so changing a job's Id after it is added leaves it stored
    /// under its old key.
    /// </summary>
    protected override Guid GetKeyForItem(Job item) {
        return item.Id;
    }
    
    #endregion
}

public class JobCollectionJsonConverter : JsonConverter<JobCollection> {
    /// <summary>
    /// A JSON null gives a null collection, and an array gives a filled one. Any other token, or
    /// input that ends before the array closes, throws JsonException.
    /// </summary>
    public override JobCollection? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
        switch (reader.TokenType) {
            case JsonTokenType.StartArray: {
                var result = new JobCollection();

                while (reader.Read()) {
                    switch (reader.TokenType) {
                        // Only object tokens become jobs; other elements, such as a null in the
                        // array, are passed over.
                        case JsonTokenType.StartObject:
                            var job = JsonSerializer.Deserialize<Job>(ref reader, options);
                            result.Add(job);
                            break;
                        case JsonTokenType.EndArray:
                            return result;
                    }
                }
                break;
            }

            case JsonTokenType.Null:
                return null;
        }
        
        throw new JsonException();
    }

    /// <summary>
    /// A null collection writes JSON null, which Read turns back into null.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, JobCollection? value, JsonSerializerOptions options) {
        if (value == null) {
            writer.WriteNullValue();
            return;
        }
        
        writer.WriteStartArray();
        foreach (var job in value) {
            JsonSerializer.Serialize(writer, job, options);
        }
        writer.WriteEndArray();
    }
}
