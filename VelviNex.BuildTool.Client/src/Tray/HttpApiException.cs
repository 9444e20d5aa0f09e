/*
 * Exception type with the three usual constructors: no arguments, a message, or a message and an
 * inner exception.
 */
using System;

namespace VelviNex.BuildTool.Client.Tray;

public class HttpApiException : Exception {
    public HttpApiException(string message)
        : base(message) { }

        
    public HttpApiException(string message, Exception innerException)
        : base(message, innerException) { }

    public HttpApiException() { }
}
