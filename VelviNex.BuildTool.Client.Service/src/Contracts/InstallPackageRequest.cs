/*
 * Request body for installing or validating a package, carrying the package id, parameter values
 * keyed by name and credentials. JobId is kept out of both JSON serializers, so a client cannot
 * set it; the controller reads it back after queueing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace VelviNex.BuildTool.Client.Contracts
{
    [DataContract]
    public class InstallPackageRequest
    {
        [DataMember]
        public Guid PackageId { get; set; }

        [DataMember]
        public string PackageName { get; set; }

        [DataMember]
        public Dictionary<string, string> Parameters { get; set; }

        [DataMember]
        public FinancialsCredentials Credentials { get; set; }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public Guid JobId { get; set; }
    }
}
