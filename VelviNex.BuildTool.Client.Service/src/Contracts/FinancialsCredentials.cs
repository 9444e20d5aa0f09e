/*
 * Data contract holding server, database, company code and sign-in details; the package controller
 * passes it to the access check and to the database access it uses when resolving parameter
 * expressions.
 */
using VelviNex.BuildTool.Core.Execution;
using System.Runtime.Serialization;

namespace VelviNex.BuildTool.Client.Contracts
{
    [DataContract]
    public class FinancialsCredentials : IFinancialsCredentials
    {
        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public string CompanyCode { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
