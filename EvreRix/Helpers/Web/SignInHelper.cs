/*
 * Performs the dealer sign-in call against the public server API and checks whether that API is
 * reachable. DoDealerSignIn wraps the request as a GetDealerPerson command, serializes it with
 * JSONSerializer, posts it through a shared WebClient and unwraps the server's Response envelope
 * into a PersonSignResponse.
 */
using SharedSources;
using EvreRix.Models;
using EvreRix.Models.SignIn;
using EvreRix.Models.DornezoServerApi;
using System;
using System.Net;
using System.Text;

namespace EvreRix.Helpers.Web
{
  internal class SignInHelper
  {
    /// <summary>
    /// This one client is reused by every DoDealerSignIn call, so its headers are cleared and set
    /// again before each upload.
    /// </summary>
    private static readonly WebClient webClient = new WebClient();
    private static readonly string signInUrl = "https://www.vendor.example/ServerApi/ApiPublic";
    private static readonly string signInApiCommand = "GetDealerPerson";

    public static PersonSignResponse DoDealerSignIn(PersonSignInRequest personSignInRequest)
    {
      PersonSignResponse personSignIn = null;
      try
      {
        SignInRequest signInRequest = new SignInRequest()
        {
          cmd = signInApiCommand,
          value = personSignInRequest
        };

        string data = JSONSerializer<SignInRequest>.Serialize(signInRequest);

        webClient.Headers.Clear();
        webClient.Headers.Add("Content-Type", "application/json");
        webClient.Encoding = Encoding.UTF8;

        string response = webClient.UploadString(new Uri(signInUrl), data);

        // A server failure becomes a new response with success false and the server's message, and
        // a success returns the server's value marked successful. If any step throws, the method
        // returns null.
        if (response != null)
        {
          Response responseValue = JSONSerializer<Response>.Deserialize(response);

          if (!responseValue.success)
          {
            personSignIn = new PersonSignResponse()
            {
              success = false,
              errorMessage = responseValue.message
            };
          }
          else
          {
            personSignIn = responseValue.value;
            personSignIn.success = true;
          }
        }

      }
      catch (Exception ex)
      {
        App.ExceptErrorDebug(ex);
      }

      return personSignIn;
    }

    public static bool HaveInternetConnection()
    {

      try
      {
        // Opening the stream within the three-second Timeout set on the client counts as
        // connected. Any exception while creating the client or opening the stream returns false.
        using (CustomWebClient client = new CustomWebClient())
        {
          client.Timeout = new TimeSpan(0, 0, 3);
          using (client.OpenRead("https://www.vendor.example/ServerApi/ApiPublic"))
          {
            return true;
          }
        }
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
