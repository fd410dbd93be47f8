namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources
{
    /// <summary>
    ///   Класс ресурса со типизированными строковыми константами и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Language {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Language() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources.Language", typeof(Language).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BankIsNotSupported {
            get {
                return ResourceManager.GetString("BankIsNotSupported", resourceCulture);
            }
        }
        
        internal static string CardInformationMissing {
            get {
                return ResourceManager.GetString("CardInformationMissing", resourceCulture);
            }
        }
        
        internal static string Cashier0 {
            get {
                return ResourceManager.GetString("Cashier0", resourceCulture);
            }
        }
        
        internal static string CheckBoxCashRegister_CloseDevice_ConnectionCantBeClosed {
            get {
                return ResourceManager.GetString("CheckBoxCashRegister_CloseDevice_ConnectionCantBeClosed", resourceCulture);
            }
        }
        
        internal static string CheckBoxCashRegister_DirectIo_CommandCompleted {
            get {
                return ResourceManager.GetString("CheckBoxCashRegister_DirectIo_CommandCompleted", resourceCulture);
            }
        }
        
        internal static string CheckBoxCashRegister_DirectIo_CommandIncompleted {
            get {
                return ResourceManager.GetString("CheckBoxCashRegister_DirectIo_CommandIncompleted", resourceCulture);
            }
        }
        
        internal static string CheckBoxCashRegister_OpenDevice_ConnectionNotEstablished {
            get {
                return ResourceManager.GetString("CheckBoxCashRegister_OpenDevice_ConnectionNotEstablished", resourceCulture);
            }
        }
        
        internal static string CheckBoxCashRegister_UnableReadFile {
            get {
                return ResourceManager.GetString("CheckBoxCashRegister_UnableReadFile", resourceCulture);
            }
        }
        
        internal static string CheckBoxCashRegister_UnableRetrieveShiftInformation {
            get {
                return ResourceManager.GetString("CheckBoxCashRegister_UnableRetrieveShiftInformation", resourceCulture);
            }
        }
        
        internal static string CheckBoxCashRegister_UnableWriteFile {
            get {
                return ResourceManager.GetString("CheckBoxCashRegister_UnableWriteFile", resourceCulture);
            }
        }
        
        internal static string ConnectionInterface {
            get {
                return ResourceManager.GetString("ConnectionInterface", resourceCulture);
            }
        }
        
        internal static string DebugMode {
            get {
                return ResourceManager.GetString("DebugMode", resourceCulture);
            }
        }
        
        internal static string EnableChangeRound {
            get {
                return ResourceManager.GetString("EnableChangeRound", resourceCulture);
            }
        }
        
        internal static string EnterMail {
            get {
                return ResourceManager.GetString("EnterMail", resourceCulture);
            }
        }
        
        internal static string EnterNumber {
            get {
                return ResourceManager.GetString("EnterNumber", resourceCulture);
            }
        }
        
        internal static string FaildeToGetTaxRatesForItems {
            get {
                return ResourceManager.GetString("FaildeToGetTaxRatesForItems", resourceCulture);
            }
        }
        
        internal static string FailedGetTaxesString {
            get {
                return ResourceManager.GetString("FailedGetTaxesString", resourceCulture);
            }
        }
        
        internal static string InsufficientClientDataError {
            get {
                return ResourceManager.GetString("InsufficientClientDataError", resourceCulture);
            }
        }
        
        internal static string InvalidDataError {
            get {
                return ResourceManager.GetString("InvalidDataError", resourceCulture);
            }
        }
        
        internal static string InvalidDataErrorTitle {
            get {
                return ResourceManager.GetString("InvalidDataErrorTitle", resourceCulture);
            }
        }
        
        internal static string InvalidEnumValueError {
            get {
                return ResourceManager.GetString("InvalidEnumValueError", resourceCulture);
            }
        }
        
        internal static string IpAddress {
            get {
                return ResourceManager.GetString("IpAddress", resourceCulture);
            }
        }
        
        internal static string IpPort {
            get {
                return ResourceManager.GetString("IpPort", resourceCulture);
            }
        }
        
        internal static string LabelSettingCheckOutput {
            get {
                return ResourceManager.GetString("LabelSettingCheckOutput", resourceCulture);
            }
        }
        
        internal static string LabelSettingValueEmail {
            get {
                return ResourceManager.GetString("LabelSettingValueEmail", resourceCulture);
            }
        }
        
        internal static string LabelSettingValuePhone {
            get {
                return ResourceManager.GetString("LabelSettingValuePhone", resourceCulture);
            }
        }
        
        internal static string LabelSettingValuePrintReceipt {
            get {
                return ResourceManager.GetString("LabelSettingValuePrintReceipt", resourceCulture);
            }
        }
        
        internal static string ListBaudRate {
            get {
                return ResourceManager.GetString("ListBaudRate", resourceCulture);
            }
        }
        
        internal static string ListComPort {
            get {
                return ResourceManager.GetString("ListComPort", resourceCulture);
            }
        }
        
        internal static string NecessarilyEquipmentSettingsPayment {
            get {
                return ResourceManager.GetString("NecessarilyEquipmentSettingsPayment", resourceCulture);
            }
        }
        
        internal static string NoDefaultTax {
            get {
                return ResourceManager.GetString("NoDefaultTax", resourceCulture);
            }
        }
        
        internal static string NoPaymentTypeMapping {
            get {
                return ResourceManager.GetString("NoPaymentTypeMapping", resourceCulture);
            }
        }
        
        internal static string NotSupported {
            get {
                return ResourceManager.GetString("NotSupported", resourceCulture);
            }
        }
        
        internal static string OrderNumber {
            get {
                return ResourceManager.GetString("OrderNumber", resourceCulture);
            }
        }
        
        internal static string PaymentType_BankCards {
            get {
                return ResourceManager.GetString("PaymentType_BankCards", resourceCulture);
            }
        }
        
        internal static string PaymentType_Cash {
            get {
                return ResourceManager.GetString("PaymentType_Cash", resourceCulture);
            }
        }
        
        internal static string PaymentType_Cashless {
            get {
                return ResourceManager.GetString("PaymentType_Cashless", resourceCulture);
            }
        }
        
        internal static string PaymentTypeWithDetails {
            get {
                return ResourceManager.GetString("PaymentTypeWithDetails", resourceCulture);
            }
        }
        
        internal static string Phone {
            get {
                return ResourceManager.GetString("Phone", resourceCulture);
            }
        }
        
        internal static string PrepaymentForOrder {
            get {
                return ResourceManager.GetString("PrepaymentForOrder", resourceCulture);
            }
        }
        
        internal static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        internal static string SelectionError {
            get {
                return ResourceManager.GetString("SelectionError", resourceCulture);
            }
        }
        
        internal static string SendingACheck {
            get {
                return ResourceManager.GetString("SendingACheck", resourceCulture);
            }
        }
        
        internal static string TableNumber {
            get {
                return ResourceManager.GetString("TableNumber", resourceCulture);
            }
        }
        
        internal static string TaxRate {
            get {
                return ResourceManager.GetString("TaxRate", resourceCulture);
            }
        }
        
        internal static string TotalCostPerCheck {
            get {
                return ResourceManager.GetString("TotalCostPerCheck", resourceCulture);
            }
        }
        
        internal static string UnableCreateTransaction {
            get {
                return ResourceManager.GetString("UnableCreateTransaction", resourceCulture);
            }
        }
        
        internal static string WorksText {
            get {
                return ResourceManager.GetString("WorksText", resourceCulture);
            }
        }
    }
}
