/*
 * Posts a support message with a reply-to address as a JSON command to the public server API.
 * Failures are reported through App.ExceptErrorDebug and the call simply returns, giving the
 * caller no result.
 */
using Newtonsoft.Json;
using SharedSources;
using System;
using System.Net;
using System.Text;


namespace EvreRix.Helpers.Web
{
  public class FeedbackHelper
  {
    private static readonly WebClient webClient = new WebClient();
    private static readonly string url = "https://www.vendor.example/ServerApi/ApiPublic";

    public static void Send(string replyTo, string message)
    {
      try
      {
        webClient.Headers.Clear();
        webClient.Headers.Add("Content-Type", "application/json");
      }
      catch (Exception ex)
      {
        App.ExceptErrorDebug(ex);
        return;
      }

      webClient.Encoding = Encoding.UTF8;

      // JsonConvert.ToString quotes and escapes each field, so quotes or newlines in the text
      // cannot break the hand-built JSON. Null fields are sent as empty strings.
      string data = "{\"cmd\":\"SendSupportMessagePublic\",\"value\":{\"message\":" + JsonConvert.ToString(message ?? "") + ",\"replyTo\":" + JsonConvert.ToString(replyTo ?? "") + "}}";

      try
      {
        string response = webClient.UploadString(new Uri(url), data);
      }
      catch (Exception ex)
      {
        App.ExceptErrorDebug(ex);
        return;
      }
    }

  }
}
