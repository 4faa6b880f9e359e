/*
 * The Outlook add-in's entry class. It publishes itself and its factory through Globals, gives
 * Outlook its three ribbons, and fetches an access token when none is stored. The token is kept in
 * user settings, so later calls from any form read it from there.
 */
using System;
using Microsoft.Office.Tools.Ribbon;
using IO.Swagger.Client;
using Newtonsoft.Json.Linq;

namespace ElveRo
{
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        public static readonly int HTTP_SUCCESS_CODE = 200;

        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider)
        {
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
        }

        protected override IRibbonExtension[] CreateRibbonObjects()
        {
            return new IRibbonExtension[] { new RibbonSendSequred(), new RibbonViewEmail(), new RibbonEvveTixOptions() };
        }

        /// <summary>
        /// When no token is stored, signs in to EvveTix and stores the token it gives; answers whether
        /// a token is held.
        /// </summary>
        public static bool CheckAccessToken()
        {
            if (string.IsNullOrEmpty(Properties.Settings.Default.AccessToken))
            {
                // A new Configuration rather than the shared default, so no Authorization header
                // from an earlier call goes along.
                var response = new ApiClient(new Configuration()).Post("oauth/token");
                if ((int)response.StatusCode == HTTP_SUCCESS_CODE)
                {
                    // Reads the access_token field of the JSON answer; a missing field yields
                    // null, so the check below returns false.
                    Properties.Settings.Default.AccessToken = (string)JObject.Parse(response.Content)["access_token"];
                    Properties.Settings.Default.Save();
                }
            }
            // A failed sign-in is not thrown; the caller only gets false.
            return !string.IsNullOrEmpty(Properties.Settings.Default.AccessToken);
        }
    }

    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }
    }
}
