/*
 * Keeps one raw tax response string as a database row. Create and Json.NET use the private
 * constructor, and Entity Framework uses the protected parameterless one.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages
{
    using Newtonsoft.Json;
    using System.ComponentModel.DataAnnotations;

    internal class TaxEntity
    {
        [JsonConstructor]
        private TaxEntity(string response)
        {
            this.Response = response;
        }

        protected TaxEntity()
        {
        }

        [Key]
        public int Id { get; set; }

        public string Response { get; set; }

        internal static TaxEntity Create(string response) => new TaxEntity(response);
    }
}
