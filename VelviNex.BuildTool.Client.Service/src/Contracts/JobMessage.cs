/*
 * Data contract for a titled message with selectable options attached to a job. Each instance also
 * owns a pending string result, excluded from JSON, that code in the same process can await and
 * complete.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace VelviNex.BuildTool.Client.Contracts
{
    [DataContract]
    public class JobMessage
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public string[] Options { get; set; }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public TaskCompletionSource<string> TaskCompletionSource { get; } = new TaskCompletionSource<string>();
    }
}
