/*
 * Declares WCF service contracts for an authority client: initialisation, module data lookups and
 * connection details. Each operation returns a bool for success and passes its results and error
 * text back through out parameters. The remote variant adds fetching of queued log messages, and
 * LogLevels is a data contract enum that callers can exchange over the service.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace PriraTor.Connectors.CivicaAuthority.Library
{
    [ServiceContract]
    public interface IAuthorityClient
    {
        [OperationContract]
        bool Initialise(out string error_message);
        [OperationContract]
        bool GetModuleData(string lookup_query, string data_field, out string data_value, out string error_message);
        [OperationContract]
        bool ShowModuleXml(string prog_alias, string data_field, string description_format,
            out string data_value, out string description);
        /// <summary>
        /// Each getter carries OperationContract, so these read-only properties are exposed as
        /// service operations.
        /// </summary>
        string UserName { [OperationContract] get; }
        string ServerName { [OperationContract] get; }
        string ClientVersion { [OperationContract] get; }
        bool Connected { [OperationContract] get; }
    }

    [ServiceContract]
    public interface IRemoteAuthorityClient : IAuthorityClient
    {
        /// <summary>
        /// ServiceKnownType lets the serializer handle the MessageInfo items in the returned list.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(MessageInfo))]
        List<MessageInfo> GetQueuedLogMessages();
    }

    [DataContract]
    public enum LogLevels
    {
        [EnumMember]
        TodoItem,
        [EnumMember]
        ErrorSevere,
        [EnumMember]
        WarnSevere,
        [EnumMember]
        WarnNormal,
        [EnumMember]
        InfoNormal,
        [EnumMember]
        InfoDetail
    }
}
