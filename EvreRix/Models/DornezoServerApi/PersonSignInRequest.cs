/*
 * Sign-in payload with login, pass and scope, serialized under these exact lowercase member names;
 * scope defaults to empty.
 */
using System.Runtime.Serialization;

namespace EvreRix.Models.DornezoServerApi
{
    [DataContract]
    class PersonSignInRequest
    {
        [DataMember] public string login { get; set; }
        [DataMember] public string pass { get; set; }
        [DataMember] public string scope { get; set; } = "";
    }
}
