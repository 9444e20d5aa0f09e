using System;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core
{
    /// <summary>
    /// Exception with messages for when building the package fails.
    /// </summary>
    [Serializable]
    public class BuildPackageException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BuildPackageException" /> class.
        /// </summary>
        public BuildPackageException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildPackageException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public BuildPackageException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildPackageException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public BuildPackageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildPackageException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="SerializationException">The class name is null or <see cref="Exception.HResult"/> is zero (0).</exception>
        protected BuildPackageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
