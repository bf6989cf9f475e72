/*
 * Asks the public server API for a simple link to a path inside a container. It sends the
 * GetSimpleLink command with the key from PublicConstants and returns the link string, or null.
 */
using Newtonsoft.Json;
using SharedSources;
using System;
using System.Net;
using System.Text;

namespace EvreRix.Helpers.Web
{
  internal class SimpleLinkGenerator
  {
    private static readonly WebClient webClient = new WebClient();
    private static readonly string url = "https://www.vendor.example/ServerApi/ApiPublic";

    public static string GenerateSimpleLink(string container, string path)
    {

      try
      {
        string apiKey = PublicConstants.API_KEY_GET_SIMPLE_LINK;

        var data = new
        {
          cmd = "GetSimpleLink",
          value = new
          {
            apiKey,
            container,
            path
          }
        };

        string request = JsonConvert.SerializeObject(data);

        webClient.Headers.Clear();
        webClient.Headers.Add("Content-Type", "application/json");
        webClient.Encoding = Encoding.UTF8;

        string response = webClient.UploadString(new Uri(url), request);

        if (response != null)
        {
          // The reply is read dynamically: a true success flag returns the value field as the
          // link. A false flag, a null reply, or any exception from the request or parsing leads
          // to null.
          var dynamicObj = JsonConvert.DeserializeObject<dynamic>(response);

          bool success = dynamicObj.success;

          if (success)
          {
            return dynamicObj.value;
          }
        }
      }
      catch (Exception ex)
      {
        App.ExceptErrorDebug(ex);
      }

      return null;
    }
  }
}
