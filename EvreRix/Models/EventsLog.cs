/*
 * Reports a product install to the Dornezo server as a single JSON event. MakeInstallEvent checks
 * the connection and office flags, builds the body with PrepareMessage and posts it with a
 * CustomWebClient, then logs the raw reply. Every failure, including timeouts, is passed to
 * App.ExceptErrorDebug, so callers never see an exception.
 */
using Newtonsoft.Json.Linq;
using SharedSources;
using System;
using System.Text;

namespace EvreRix.Models
{
    /// <summary>
    /// Utility class that controls Events log feature
    /// </summary>
    public class EventsLog
    {
        /// <summary>
        /// Add product install event to Dornezo Log
        /// </summary>
        public static void MakeInstallEvent()
        {
            try
            {
                // Nothing is sent without a connection or when App.InsideDornezoTechOffice is
                // set.
                if (App.HaveInternetConnection && !App.InsideDornezoTechOffice)
                {
                    // UploadString is synchronous, so the caller waits for the reply or for the
                    // five-second timeout; with no method given, WebClient sends a POST.
                    CustomWebClient webClient = new() { Timeout = TimeSpan.FromSeconds(5), Encoding = Encoding.UTF8 };
                    webClient.Headers.Add("Content-Type", "application/json");
                    var res = webClient.UploadString(PublicConstants.Dornezo_ServerApi_URL, PrepareMessage());

                    Logger.Log($"Add event response: {res}", Logger.LogMessageLevel.Info);
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        private static String PrepareMessage()
        {
            // The two texts can differ in bitness: on a 64-bit OS with Force32Enabled set, the
            // first ends in x64 and the second in x86.
            string installMsg = "Установка " + PublicConstants.ShortName + " " + PublicConstants.Build + " " + PublicConstants.CamVersion + " " + PublicConstants.Duid +
                   (Environment.Is64BitOperatingSystem ? " x64" : " x86");

            string installedMsg = "Установлен " + PublicConstants.ShortName + " " + PublicConstants.Build + " " + PublicConstants.CamVersion + " " + PublicConstants.Duid +
                   (PublicConstants.Is64BitOperatingSystem && !PublicConstants.Force32Enabled ? " x64" : " x86");

            // Resulting shape: {"cmd":"AddEventLogMessage","value":{author, method, returnMessage,
            // apikey}}.
            var reqBody = new JObject { { "cmd", "AddEventLogMessage" } };

            var value = new JObject
            {
                { "author", $"DornezoCAM Installer v{PublicConstants.InstallerVers}" },
                { "method", installMsg },
                { "returnMessage", installedMsg },
                { "apikey", ADD_EVENT_API_KEY }
            };

            reqBody.Add("value", value);

            return reqBody.ToString();
        }

        protected static readonly string ADD_EVENT_API_KEY = "YOUR_API_KEY";
    }
}
