/*
 * Server reply envelope: a success flag, message text, and a PersonSignResponse under value.
 */
using System.Runtime.Serialization;

namespace EvreRix.Models.DornezoServerApi
{
    [DataContract]
    class Response
    {
        [DataMember] public bool success { get; set; }
        [DataMember] public string message { get; set; }
        [DataMember] public PersonSignResponse value { get; set; }
    }
}
