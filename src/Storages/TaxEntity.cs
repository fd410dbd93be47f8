namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storages
{
    using Newtonsoft.Json;
    using System.ComponentModel.DataAnnotations;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// Single-row store for the raw tax response string.
    /// </summary>
    [Table(Name = nameof(TaxEntity))]
    internal class TaxEntity
    {
        [JsonConstructor]
        private TaxEntity(string response)
        {
            this.Response = response;
        }

        /// <summary>
        /// Parameterless constructor used by Entity Framework to materialize rows.
        /// </summary>
        protected TaxEntity()
        {
        }

        [Key]
        public int Id { get; set; }

        /// <summary>
        /// May be null; holds the response text exactly as given.
        /// </summary>
        [Column(CanBeNull = true)]
        public string Response { get; set; }

        internal static TaxEntity Create(string response) => new TaxEntity(response);
    }
}
