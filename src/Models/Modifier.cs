/*
 * Holds a product id and a mark string that only the constructor can set. default(Modifier) has an
 * empty Guid and a null Mark.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models
{
    using System;

    internal struct Modifier
    {
        public Guid ProductId { get; private set; }

        public string Mark { get; private set; }

        public Modifier(Guid productId, string mark)
        {
            this.ProductId = productId;
            this.Mark = mark;
        }
    }
}
