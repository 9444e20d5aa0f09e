/*
 * Payload classes for connection and job events. ConnectedEvent and ConnectionLostEvent carry no
 * data. The job events carry a full Job, or only a job Id where the job is removed. Each property
 * is get-only and is set once in the constructor.
 */
using System;

using VelviNex.BuildTool.Client.Contracts;

namespace VelviNex.BuildTool.Client.Tray; 

public class ConnectedEvent {
    public ConnectedEvent() { }
}

public class ConnectionLostEvent {
    public ConnectionLostEvent() { }
}

public class JobCreatedEvent {
    public Job Job { get; }
    
    public JobCreatedEvent(Job job) {
        Job = job;
    }
}

public class JobUpdatedEvent {
    public Job Job { get; }

    public JobUpdatedEvent(Job job) {
        Job = job;
    }
}

public class JobLogMessageEvent {
    public Guid JobId { get; }
    /// <summary>
    /// TaskId is nullable, so a log line can be linked to the job alone.
    /// </summary>
    public Guid? TaskId { get; }
    public string LogMessage { get; }

    public JobLogMessageEvent(Guid jobId, Guid? taskId, string logMessage) {
        JobId = jobId;
        TaskId = taskId;
        LogMessage = logMessage;
    }
}

public class JobMessagePromptEvent {
    public Guid JobId { get; }
    /// <summary>
    /// This pairs the job Id with the JobMessage, whose Options are the choices offered for that
    /// message.
    /// </summary>
    public JobMessage Message { get; }
    
    public JobMessagePromptEvent(Guid jobId, JobMessage message) {
        JobId = jobId;
        Message = message;
    } 
}

public class JobDeletedEvent {
    public Guid JobId { get; }

    public JobDeletedEvent(Guid jobId) {
        JobId = jobId;
    }
}
