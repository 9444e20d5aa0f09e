using System;

namespace VelviNex.BuildTool.Core.Execution
{
    /// <summary>
    /// Provides event delegation for messages which should be output to the user.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Initialises a new instance of the <see cref="MessageEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message to be output.</param>
        public MessageEventArgs(string message)
        {
            // The message is stored as given; null is not rejected.
            Message = message;
        }
    }
}
