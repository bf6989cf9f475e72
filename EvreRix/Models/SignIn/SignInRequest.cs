/*
 * Sign-in request: the inherited cmd plus credentials in a PersonSignInRequest under value.
 */
using System.Runtime.Serialization;
using EvreRix.Models.DornezoServerApi;

namespace EvreRix.Models.SignIn
{
    [DataContract]
    class SignInRequest : Request
    {
        [DataMember] public PersonSignInRequest value { get; set; }
    }
}
