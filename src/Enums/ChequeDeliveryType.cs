namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Enums
{
    /// <summary>
    /// How the fiscal receipt reaches the customer. SendToPhone and SendToEmail are the chooser's
    /// item indexes 0 and 1.
    /// </summary>
    internal enum ChequeDeliveryType
    {
        SendToPhone = 0,
        SendToEmail = 1,
        PrintReceipt,
        CancelledByClient
    }
}
