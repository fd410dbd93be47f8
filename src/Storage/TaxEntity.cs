/*
 * Maps the single stored row to table Client, with a required Guid key and an optional Response
 * string.
 */
using System;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Storage {
    [Table(Name = "Client")]
    internal class TaxEntity {
        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid Id { get; set; }

        [Column(CanBeNull = true)]
        public string Response { get; set; }
    }
}
