/*
 * Sends a sale line's barcodes to FP in a fixed order: first the container barcode, then the
 * sale's marking codes, then the commodity marks stored on the order's modifiers for the line's
 * first order item. Each call to FP is logged before it is made.
 */
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Extensions;
using Brarovo.Front.Api.Data.Device.Tasks;
using System;
using System.Linq;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal static class PluginUkraineChequeSaleDataHelpers
    {
        private static readonly ILog _log = PluginContext.Log;
        internal static void PrintSaleData(dynamic FP, ChequeSale sale, Guid chequeTaskOrderId)
        {
            _log.StartMethod();
            if (!string.IsNullOrEmpty(sale?.UkraineChequeSaleData?.ContainerBarcode))
            {
                _log.DebugInfo($"FP.addBarcode({sale?.UkraineChequeSaleData?.ContainerBarcode})");
                FP.addBarcode(sale?.UkraineChequeSaleData?.ContainerBarcode);
            }
            if (sale?.UkraineChequeSaleData?.MarkingCodes != null && sale.UkraineChequeSaleData.MarkingCodes.Any())
            {
                foreach (var mark in sale.UkraineChequeSaleData.MarkingCodes)
                {
                    _log.DebugInfo($"FP.addExciseBarcode({mark})");
                    FP.addExciseBarcode(mark);
                }
            }
            // Only the first of the sale's OrderItemIds is used. When sale is null, Guid.Empty is
            // passed.
            PrintExciseBarcode(FP, chequeTaskOrderId, sale != null ? sale.OrderItemIds.FirstOrDefault() : Guid.Empty);
            _log.FinishMethod();
        }

        private static void PrintExciseBarcode(dynamic FP, Guid chequeTaskOrderId, Guid orderItemId)
        {
            // Rebuilds the order's Items and takes the first one whose ProductId equals
            // orderItemId.
            var item = PluginModifierHelpers.GetOrderItems(PluginContext.Operations.TryGetOrderById(chequeTaskOrderId)).FirstOrDefault(x => x.ProductId == orderItemId);
            if (item.Modifiers == null)
                return;
            foreach (var modifier in item.Modifiers)
            {
                _log.DebugInfo("FP.addExciseBarcode(" + modifier.Mark + ")");
                FP.addExciseBarcode(modifier.Mark);
            }
        }
    }
}
