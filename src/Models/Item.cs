/*
 * Pairs a product id with a list of modifiers that only the constructor can set. The list is
 * stored by reference, so later changes the caller makes to it show through. default(Item) has an
 * empty Guid and a null list.
 */
namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models
{
    using System;
    using System.Collections.Generic;

    internal struct Item
    {
        public Item(Guid productId, List<Modifier> modifiers)
        {
            this.ProductId = productId;
            this.Modifiers = modifiers;
        }

        public Guid ProductId { get; private set; }

        public List<Modifier> Modifiers { get; private set; }
    }
}
