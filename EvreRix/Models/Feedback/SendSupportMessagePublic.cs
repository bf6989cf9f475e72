/*
 * Support message body: reply address and text, both empty strings by default.
 */
using System.Runtime.Serialization;

namespace EvreRix.Models.Feedback
{
    [DataContract]
    public class SendSupportMessagePublic
    {
        [DataMember] public string replyTo { get; set; } = "";
        [DataMember] public string message { get; set; } = "";
    }
}
