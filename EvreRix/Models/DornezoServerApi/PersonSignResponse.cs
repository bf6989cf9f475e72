/*
 * Person profile sent by the server, with contact and company fields plus a success flag and error
 * text; when built in code every string starts empty and success starts true.
 */
using System.Runtime.Serialization;

namespace EvreRix.Models.DornezoServerApi
{
    [DataContract]
    public class PersonSignResponse
    {
        [DataMember] public string name { get; set; } = "";
        [DataMember] public string login { get; set; } = "";
        [DataMember] public string email { get; set; } = "";
        [DataMember] public string phone { get; set; } = "";
        [DataMember] public string country { get; set; } = "";
        [DataMember] public string company { get; set; } = "";
        [DataMember] public string companyInfo { get; set; } = "";
        [DataMember] public bool success { get; set; } = true;
        [DataMember] public string errorMessage { get; set; } = "";
    }
}
