using System.Collections.Generic;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Interfaces
{
    /// <summary>
    /// Turns a bank slip's label/value pairs into card transaction data.
    /// </summary>
    internal interface IBankDataParser
    {
        ParsedData Parse(Dictionary<string, string> rawData);
    }
}
