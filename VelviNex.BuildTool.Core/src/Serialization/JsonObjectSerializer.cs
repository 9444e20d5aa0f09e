using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace VelviNex.BuildTool.Core.Serialization
{
    /// <summary>
    /// Provides a serializer that stores data in JSON format.
    /// </summary>
    public class JsonObjectSerializer : IObjectSerializer, ISerializationBinder
    {
        private readonly JsonSerializer _serializer;

        /// <summary>
        /// Gets the file extension associated with this format.
        /// </summary>
        public string FileExtension { get; } = ".json";

        public JsonObjectSerializer()
        {
            // These settings shape the exact bytes written, and the signature hashes those bytes.
            // Changing any of them changes the signature of the same object.
            // CheckAdditionalContent makes reading continue to the end and fail on trailing
            // content.
            _serializer = new JsonSerializer
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                Culture = System.Globalization.CultureInfo.InvariantCulture,
                DateParseHandling = DateParseHandling.DateTimeOffset,
                DefaultValueHandling = DefaultValueHandling.Include,
                Formatting = Formatting.None,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                TypeNameHandling = TypeNameHandling.Auto,
                CheckAdditionalContent = true,
                SerializationBinder = this
            };
        }

        /// <summary>
        /// Deserializes a stream into an object.
        /// </summary>
        /// <typeparam name="T">The type of object in the stream.</typeparam>
        /// <param name="stream">The stream, positioned at the start of the data to deserialize.</param>
        /// <param name="signature">The base-64 representation of the SHA-256 signature of the data.</param>
        /// <returns>A strongly-typed deserialized data object.</returns>
        /// <remarks>
        /// The stream should be positioned at the start of
        /// the object to deserialize, and the stream should
        /// be left open after the deserialization.
        /// </remarks>
        public T Deserialize<T>(Stream stream, out string signature)
        {
            using (var hash = BuildPackageValidator.CreateIncrementalHash())
            {
                T obj;
                // StreamReader reads ahead in blocks, so the hash covers every byte pulled from
                // the stream, not only the JSON text.
                using (var signatureStream = new HashStream(stream, hash, FileAccess.Read))
                using (var reader = new StreamReader(signatureStream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    obj = _serializer.Deserialize<T>(jsonReader);
                }

                signature = Convert.ToBase64String(hash.GetHashAndReset());

                return obj;
            }
        }

        /// <summary>
        /// Serializes a stream into an object.
        /// </summary>
        /// <typeparam name="T">The type of object in the stream, used for type information when deserializing.</typeparam>
        /// <param name="stream">The stream, positioned at the start of where the serialization should begin.</param>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="signature">The base-64 representation of the SHA-256 signature of the serialized data.</param>
        /// <remarks>
        /// The stream should be positioned at the start of
        /// the object to deserialize, and the stream should
        /// be left open after the deserialization.
        /// </remarks>
        public void Serialize<T>(Stream stream, T obj, out string signature)
        {
            using (var hash = BuildPackageValidator.CreateIncrementalHash())
            {
                // StreamWriter writes UTF-8 without a byte order mark by default.
                using (var signatureStream = new HashStream(stream, hash, FileAccess.Write))
                using (var writer = new StreamWriter(signatureStream))
                using (var jsonWriter = new JsonTextWriter(writer))
                {
                    _serializer.Serialize(jsonWriter, obj, typeof(T));
                }

                // StreamWriter and JsonTextWriter flush on dispose, so the hash is complete only
                // after the using block ends. Taking it inside would miss buffered bytes.
                signature = Convert.ToBase64String(hash.GetHashAndReset());
            }
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // NOTE: Assembly name is not used in this project, as
            // the assembly information is always hidden from consumers
            // by the builder process. Assembly information is not relevant,
            // and we don't want consumers to ever have to depend on our
            // build tool's assemblies (as they are project-specific & meaningless).
            assemblyName = null;

            // Types without StepInfoAttribute get a null type name. A step named Copy at version
            // 2.1 is written as "Copy/2.1".
            var attr = serializedType.GetCustomAttribute<StepInfoAttribute>();
            if (attr != null)
            {
                typeName = $"{attr.Name}/{attr.Version}";
            }
            else
            {
                typeName = null;
            }
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            // Empty segments are dropped, so "Copy//2.1" reads as Copy 2.1, while "" or "/" binds
            // to nothing. A missing version means 1.0, and a malformed one makes Version.Parse
            // throw.
            var parts = typeName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }

            var stepName = parts[0];
            var stepVersion = parts.Length >= 2 ? Version.Parse(parts[1]) : new Version(1, 0);

            // Find an exact step, or a compatible step that has a higher version number.
            var step = StepDescriptor.EnumerateAll()
                .Where(step => step.Name == stepName && step.Version >= stepVersion)
                .OrderBy(step => step.Version)
                .FirstOrDefault();

            // If Copy exists at 2.0, 2.5 and 3.0, "Copy/2.1" binds to 2.5 and "Copy/3.1" throws.
            if (step == null)
            {
                throw new SerializationStepNotFoundException(stepName, stepVersion);
            }

            return step.StepType;
        }
    }

    /// <summary>
    /// Provides an exception that is thrown when a process 
    /// cannot be deserialized because it references an unknown
    /// build step.
    /// </summary>
    [Serializable]
    public class SerializationStepNotFoundException : Exception
    {
        public SerializationStepNotFoundException()
        {
        }

        public SerializationStepNotFoundException(string stepName, Version stepVersion)
            : this($"The step '{stepName}' v{stepVersion} is not supported by this version of the software.")
        {
        }

        public SerializationStepNotFoundException(string message) : base(message)
        {
        }

        public SerializationStepNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected SerializationStepNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
