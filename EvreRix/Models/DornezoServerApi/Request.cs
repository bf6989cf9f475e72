/*
 * Abstract base for server API requests, carrying the command name in cmd, empty by default.
 */
using System.Runtime.Serialization;

namespace EvreRix.Models.DornezoServerApi
{
    [DataContract]
    public abstract class Request
    {
        [DataMember] public string cmd { get; set; } = "";
    }
}
