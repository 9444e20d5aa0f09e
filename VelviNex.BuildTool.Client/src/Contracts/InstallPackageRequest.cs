/*
 * Data contracts for a package install request. The request names the package by Id and name,
 * passes free-form string parameters, and nests a FinancialsCredentials object with server,
 * database, company and login fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Client.Contracts;

[DataContract]
public class FinancialsCredentials {
    [DataMember]
    public string? Server { get; set; }

    [DataMember]
    public string? Database { get; set; }

    [DataMember]
    public string? CompanyCode { get; set; }
    
    [DataMember]
    public string? UserId { get; set; }
    
    [DataMember]
    public string? Password { get; set; }
}

[DataContract]
public class InstallPackageRequest {
    [DataMember]
    public Guid PackageId { get; set; }

    [DataMember]
    public string? PackageName { get; set; }

    /// <summary>
    /// Parameters has no default value, so it stays null unless a caller or the serializer assigns
    /// it.
    /// </summary>
    [DataMember]
    public Dictionary<string, string> Parameters { get; set; }

    [DataMember]
    public FinancialsCredentials Credentials { get; set; }
}
