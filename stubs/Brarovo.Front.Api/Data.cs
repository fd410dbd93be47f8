// Stand-in for the host program's data API: orders, clients, payments, documents, users and the view manager.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Payments;

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        IEnumerable<Guid> CustomerIds { get; }
        IEnumerable<IOrderRootItem> Items { get; }
        IEnumerable<OrderPayment> Payments { get; }
        string TryGetOrderExternalDataByKey(string key);
    }

    public interface IDeliveryOrder : IOrder
    {
        string Phone { get; }
        string Email { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public List<Guid> CustomerIds { get; set; } = new List<Guid>();
        public List<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
        public List<OrderPayment> Payments { get; set; } = new List<OrderPayment>();
        /// <summary>
        /// External data lives in a plain dictionary here: TryGetOrderExternalDataByKey gives null
        /// for a missing key and throws ArgumentNullException on a null key.
        /// </summary>
        public Dictionary<string, string> ExternalData { get; set; } = new Dictionary<string, string>();
        IEnumerable<Guid> IOrder.CustomerIds => CustomerIds;
        IEnumerable<IOrderRootItem> IOrder.Items => Items;
        IEnumerable<OrderPayment> IOrder.Payments => Payments;
        public string TryGetOrderExternalDataByKey(string key) => ExternalData.TryGetValue(key, out var value) ? value : null;
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public string Phone { get; set; }
        public string Email { get; set; }
    }

    public class OrderPayment
    {
        public IPaymentType Type { get; set; }
        public object AdditionalData { get; set; }
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IEnumerable<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        CompoundItemComponent PrimaryComponent { get; }
        CompoundItemComponent SecondaryComponent { get; }
        IEnumerable<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderModifierItem
    {
        Guid Id { get; }
        string CommodityMark { get; }
        Product Product { get; }
    }

    public class OrderProductItem : IOrderProductItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public List<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();
        IEnumerable<IOrderModifierItem> IOrderProductItem.AssignedModifiers => AssignedModifiers;
    }

    public class OrderServiceItem : IOrderServiceItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
    }

    public class OrderCompoundItem : IOrderCompoundItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public CompoundItemComponent PrimaryComponent { get; set; }
        public CompoundItemComponent SecondaryComponent { get; set; }
        public List<IOrderModifierItem> CommonModifiers { get; set; } = new List<IOrderModifierItem>();
        IEnumerable<IOrderModifierItem> IOrderCompoundItem.CommonModifiers => CommonModifiers;
    }

    public class CompoundItemComponent
    {
        public Product Product { get; set; }
        public List<IOrderModifierItem> Modifiers { get; set; } = new List<IOrderModifierItem>();
    }

    public class OrderModifierItem : IOrderModifierItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string CommodityMark { get; set; }
        public Product Product { get; set; }
    }

    public class Product
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Price { get; set; }
        public NomenclatureCode OuterEconomicActivityNomenclatureCode { get; set; }
    }

    public class NomenclatureCode
    {
        public string Code { get; set; }
        public bool IsMarked { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Brd
{
    public interface IClient
    {
        Guid Id { get; }
        IEnumerable<ClientContact> Phones { get; }
        IEnumerable<ClientContact> Emails { get; }
    }

    public class Client : IClient
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public List<ClientContact> Phones { get; set; } = new List<ClientContact>();
        public List<ClientContact> Emails { get; set; } = new List<ClientContact>();
        IEnumerable<ClientContact> IClient.Phones => Phones;
        IEnumerable<ClientContact> IClient.Emails => Emails;
    }

    public class ClientContact
    {
        public string Value { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card,
        External
    }

    public interface IPaymentType
    {
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public class PaymentType : IPaymentType
    {
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
    }

    /// <summary>What a card payment item carries; CustomData is the card transaction as JSON.</summary>
    public class CardPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }

        /// <summary>
        /// A null Document converts to a null XElement instead of throwing.
        /// </summary>
        public static implicit operator XElement(Document document) => document?.Markup;
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
        string Name { get; }
    }

    public class User : IUser
    {
        public string Name { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.View
{
    public interface ICafeSession
    {
    }
}

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string header, string message);
        /// <summary>Index of the chosen item, or cancelResult when the user cancels.</summary>
        int ShowChooserPopup(string header, List<string> items, int cancelResult);
        /// <summary>The typed text, or null when the user cancels.</summary>
        string ShowKeyboard(string header, string initialText);
    }
}
