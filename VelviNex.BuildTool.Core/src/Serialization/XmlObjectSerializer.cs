using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core.Serialization
{
    /// <summary>
    /// Provides a serializer that stores data in XML format.
    /// </summary>
    public class XmlObjectSerializer : IObjectSerializer
    {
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
            // Derived types in the data must be known to T's contract, for example through Step's
            // KnownType method.
            var serializer = new DataContractSerializer(typeof(T));

            using (var hash = BuildPackageValidator.CreateIncrementalHash())
            {
                T result;
                using (var signatureStream = new HashStream(stream, hash, FileAccess.Read))
                {
                    // ReadObject reads through the hashing stream, so the signature covers the
                    // bytes the XML reader consumed.
                    result = (T)serializer.ReadObject(signatureStream);
                }

                signature = Convert.ToBase64String(hash.GetHashAndReset());

                return result;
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
            var serializer = new DataContractSerializer(typeof(T));

            using (var hash = BuildPackageValidator.CreateIncrementalHash())
            {
                using (var signatureStream = new HashStream(stream, hash, FileAccess.Write))
                {
                    serializer.WriteObject(signatureStream, obj);
                }

                // Taken after the hashing stream is disposed. WriteObject flushes its own writer
                // before returning, so every written byte is already counted.
                signature = Convert.ToBase64String(hash.GetHashAndReset());
            }
        }

        /// <summary>
        /// Gets the file extension associated with this format.
        /// </summary>
        public string FileExtension { get; } = ".xml";
    }
}
