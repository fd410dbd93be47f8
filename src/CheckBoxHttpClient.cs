/*
 * Sends requests to the configured CheckBox server through one HttpClient shared by all instances,
 * carrying a license key header. It reads the tax list as JSON. Any failure is logged and returns
 * an empty list instead of throwing, so callers treat an empty result as no fresh data.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Newtonsoft.Json;

using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA
{
    internal class CheckBoxHttpClient
    {
        private protected static HttpClient HttpClient = new HttpClient();
        /// <summary>
        /// VerifyUri runs during static initialization, so a bad KassaServer value surfaces as a
        /// TypeInitializationException on the first use of this class.
        /// </summary>
        private protected static readonly Uri ServerUrl = VerifyUri(Properties.Settings.Default.KassaServer);
        private protected static readonly string Token = Properties.Settings.Default.APIKey;

        internal CheckBoxHttpClient()
        {            
            PluginContext.Log.InfoFormat("Initializing  CheckBoxHttpClient http client...");
            // The shared client is set up once: after its first request HttpClient rejects changes
            // to BaseAddress and Timeout.
            if (HttpClient.BaseAddress == null)
            {
                HttpClient.BaseAddress = ServerUrl;
                HttpClient.Timeout = TimeSpan.FromMinutes(1.0);
                HttpClient.DefaultRequestHeaders.Add("Accept", "application/json; charset=utf-8");
                HttpClient.DefaultRequestHeaders.Add("X-License-Key", Token);
            }
            PluginContext.Log.InfoFormat("CheckBoxHttpClient initialized");
        }

        internal async System.Threading.Tasks.Task<IEnumerable<FiscalRegisterTax>> GetTaxesAsync(string controllerName)
        {
            try
            {

                HttpResponseMessage response = await HttpClient.GetAsync(controllerName);
                response.EnsureSuccessStatusCode();

                IList<FiscalRegisterTax> taxes = JsonConvert.DeserializeObject<IList<FiscalRegisterTax>>(response.Content.ReadAsStringAsync().Result);
                // A JSON body of null deserializes to null, which is turned into an empty list.
                return taxes ?? new List<FiscalRegisterTax>();
            }
            catch (Exception e)
            {
                PluginContext.Log.ErrorFormat("An error has occurred while requesting CheckBox API: {0} ", e.Message);
                // Network errors, non-success status codes and malformed JSON all end here.
                return new List<FiscalRegisterTax>();
            }
        }

        private static Uri VerifyUri(string uriName)
        {
            if (!uriName.EndsWith("/"))
                uriName += @"/";
            if (Uri.TryCreate(uriName, UriKind.Absolute, out var result) &&
                (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps))
            {
                return result;
            }
            PluginContext.Log.ErrorFormat("Check KassaServer setting in app.config");
            throw new PluginSettingsException("Check KassaServer setting in app.config");
        }

    }
}
