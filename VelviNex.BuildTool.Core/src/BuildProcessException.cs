using System;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Core
{
    /// <summary>
    /// Exception with messages for when the build process is encountered with an unhandled exception.
    /// </summary>
    [Serializable]
    public class BuildProcessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BuildProcessException" /> class.
        /// </summary>
        public BuildProcessException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildProcessException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public BuildProcessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildProcessException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public BuildProcessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildProcessException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="SerializationException">The class name is null or <see cref="Exception.HResult"/> is zero (0).</exception>
        protected BuildProcessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
