/*
 * Holds one tax record from the CheckBox API and turns the API's tax list into host tax items,
 * cached in a static list. The first call fetches the taxes through CheckBoxHttpClient, and a
 * non-empty answer is saved to local storage. Otherwise the last stored answer is used. With
 * neither, an error message is shown and the failure reaches the caller as a
 * PluginSettingsException. Later calls return the cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages;

using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA
{
    internal class FiscalRegisterTax
    {
        #region Public properties

        [JsonProperty("id")] 
        internal string Id { get; set; }
        
        /// <summary>
        /// Being internal and without JsonProperty, Json.NET neither fills nor writes this
        /// property, so it is set only by code.
        /// </summary>
        internal Guid InternalId { get; set; }

        [JsonProperty("code")] 
        internal int Code { get; set; }

        [JsonProperty("label")] 
        internal string Label { get; set; }

        [JsonProperty("symbol")] 
        internal string Symbol { get; set; }

        [JsonProperty("rate")] 
        internal decimal? Rate { get; set; }

        [JsonProperty("extra_rate")] 
        internal decimal? ExtraRate { get; set; }

        [JsonProperty("included")] 
        internal bool Included { get; set; }

        [JsonProperty("created_at")] 
        internal DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")] 
        internal DateTime? UpdatedAt { get; set; }

        [JsonProperty("no_vat")] 
        internal bool NoVAT { get; set; }

        [JsonProperty("advanced_code")] 
        internal string AdvancedCode { get; set; }

        [JsonProperty("decimal_rate")] 
        internal decimal? DecimalRate { get; set; }

        [JsonProperty("decimal_extra_rate")] 
        internal decimal? DecimalExtraRate { get; set; }

        #endregion

        #region Private,Protected &Internal Fields

        /// <summary>
        /// Static cache shared by every caller and filled once. After it has items,
        /// GetFiscalRegisterTaxItems returns it without calling the API.
        /// </summary>
        internal static List<FiscalRegisterTaxItem> InternalTaxesData = new List<FiscalRegisterTaxItem>();
        private protected static readonly Storage _storage = new Storage(PluginContext.Log);

        #endregion

        #region Static & Constant Methods

        internal static IEnumerable<FiscalRegisterTaxItem> GetFiscalRegisterTaxItems()
        {
            // A list already holding, say, five items is returned as it is, with no request and no
            // storage access.
            if (InternalTaxesData.Count() > 0)
            {
                return InternalTaxesData;               
            }

            IEnumerable<FiscalRegisterTax> externalTaxes;
            try
            {
                externalTaxes = GetExternalRegisterTaxes();
            }
            catch (Exception exception)
            {
                // Any failure, including the OpenDeviceException thrown below, is rethrown as
                // PluginSettingsException with only its message.
                throw new PluginSettingsException(exception.Message);
            }

            return FillFiscalRegisterTaxItems(externalTaxes);
        }

        /// <summary>
        /// Items are appended to the static cache. This runs only while the cache is empty, so
        /// entries do not pile up.
        /// </summary>
        private static IEnumerable<FiscalRegisterTaxItem> FillFiscalRegisterTaxItems(IEnumerable<FiscalRegisterTax> externalFiscalRegisterTaxes)
        {
            foreach (var tax in externalFiscalRegisterTaxes)
            {
                // A service tax is marked as VAT unless its no_vat flag is set. The stored rate is
                // the sum of the base and extra rates with missing parts taken as zero, e.g. 20 and
                // 5 give 25, and null and 5 give 5.
                InternalTaxesData.Add(new FiscalRegisterTaxItem(
                    fiscalCode: tax.Code.ToString(),
                    isVAT: !tax.NoVAT,
                    isNoVAT: tax.NoVAT,
                    rate: tax.Rate.GetValueOrDefault() + tax.ExtraRate.GetValueOrDefault(),
                    label: $"{tax.Label} (Код: {tax.Code}, Літера: {tax.Symbol})"
                ));
            }

            return InternalTaxesData;
        }

        private static IEnumerable<FiscalRegisterTax> GetExternalRegisterTaxes()
        {
            var client = new CheckBoxHttpClient();

            PluginContext.Log.InfoFormat("Trying to get settings from CheckBox API");
            // The request runs on the thread pool and the caller blocks until it ends. Awaits
            // inside it therefore do not need to resume on the blocked calling thread.
            var responseTask = System.Threading.Tasks.Task.Run(() => client.GetTaxesAsync("tax"));
            responseTask.Wait();
            IEnumerable<FiscalRegisterTax> taxesResponse = responseTask.Result;

            // An empty list counts as failure, since GetTaxesAsync also returns an empty list on
            // every error.
            if (taxesResponse is { } && taxesResponse.Count() > 0)
            {
                PluginContext.Log.InfoFormat("Taxes settings from CheckBox API received successfully");
                // The received list is stored as JSON, and the fallback below reads it back. Its
                // internal properties carry JsonProperty, so Json.NET writes them.
                _storage.InsertOrUpdateTax(JsonConvert.SerializeObject(responseTask.Result));
            }
            else
            {
                string storedResponseJson = _storage.TryGetTaxEntity()?.Response;
                // Whether a stored answer exists is decided by the check below on the stored text,
                // not by this result.
                taxesResponse = JsonConvert.DeserializeObject<IEnumerable<FiscalRegisterTax>>(storedResponseJson ?? string.Empty);
                if (!string.IsNullOrWhiteSpace(storedResponseJson))
                {
                    // Stored text that deserializes to null is treated as a failed tax request.
                    return taxesResponse ?? throw new OpenDeviceException(Language.FailedGetTaxesString);
                }
                else
                {
                    // A message is shown to the user for five minutes before the exception ends
                    // the load.
                    PluginContext.Operations.AddErrorMessage(Language.FailedGetTaxesString, "CheckBoxPlugin", TimeSpan.FromMinutes(5));
                    throw new OpenDeviceException(Language.FailedGetTaxesString);
                }
            }

            return taxesResponse;
        }

        #endregion
    }
}
