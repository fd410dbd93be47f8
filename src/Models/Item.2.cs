using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Models {
    /// <summary>
    /// Value type, but Modifiers is a shared list reference. Copies of an Item point to the same
    /// list, and the list may be null.
    /// </summary>
    internal struct Item {
        public Guid ProductId { get; private set; }
        public List<Modifier> Modifiers { get; private set; }

        public Item(Guid productId, List<Modifier> modifiers) {
            ProductId = productId;
            Modifiers = modifiers;
        }
    }

    internal struct Modifier {
        public Guid ProductId { get; private set; }
        public string Mark { get; private set; }

        public Modifier(Guid productId, string mark) {
            ProductId = productId;
            Mark = mark;
        }
    }
}
