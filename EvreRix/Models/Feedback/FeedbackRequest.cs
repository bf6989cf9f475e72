/*
 * Support-message request: the inherited cmd plus a SendSupportMessagePublic under value.
 */
using System.Runtime.Serialization;
using EvreRix.Models.DornezoServerApi;

namespace EvreRix.Models.Feedback
{
    [DataContract]
    class FeedbackRequest : Request
    {
        [DataMember] public SendSupportMessagePublic value { get; set; }
    }
}
