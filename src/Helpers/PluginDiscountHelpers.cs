/*
 * Turns a sale line's increase or discount fields into one signed amount or one signed percent,
 * which are returned as out values.
 */
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal static class PluginDiscountHelpers
    {
        internal static void GetDiscountSumAndDiscountPercent(ChequeSale sale, out double discountSum, out double discountPercent)
        {
            discountSum = 0.0;
            discountPercent = 0.0;
            // The fields are checked in the order IncreaseSum, Increase, DiscountSum, Discount,
            // and the first positive one wins, so at most one output is non-zero. Increases stay
            // positive and discounts are negated: DiscountSum 15 alone gives discountSum -15 and
            // discountPercent 0. With nothing positive, both outputs stay 0.
            if (sale.IncreaseSum.GetValueOrDefault(0m) > 0m)
            {
                discountSum = (double)sale.IncreaseSum.GetValueOrDefault(0m);
                return;
            }
            if (sale.Increase.GetValueOrDefault(0m) > 0m)
            {
                discountPercent = (double)sale.Increase.GetValueOrDefault(0m);
                return;
            }
            if (sale.DiscountSum.GetValueOrDefault(0m) > 0m)
            {
                discountSum = -(double)sale.DiscountSum.GetValueOrDefault(0m);
                return;
            }
            if (sale.Discount.GetValueOrDefault(0m) > 0m)
            {
                discountPercent = -(double)sale.Discount.GetValueOrDefault(0m);
            }
        }
    }
}
