/*
 * Turns an order into Items, each pairing an Id with the commodity marks of that position's
 * modifiers; the cheque printing code reads these to add excise barcodes. Each root item is
 * handled by its runtime type. Product, compound and service items are supported, and a compound
 * item gives a second Item when it has a secondary component. A modifier contributes a Modifier
 * only if it is free, has a CommodityMark and its product's nomenclature code is marked. The
 * sequences are lazy, so the work and any exception happen when the result is enumerated.
 */
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Models;
using Brarovo.Front.Api.CheckBoxCashRegisterUA.Resources;
using Brarovo.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.CheckBoxCashRegisterUA.Helpers
{
    internal sealed class PluginModifierHelpers
    {
        /// <summary>
        /// Flattens each root item into one or more Items, so the output count can exceed
        /// order.Items. An order that was not found gives no Items.
        /// </summary>
        internal static IEnumerable<Item> GetOrderItems(IOrder order) => order?.Items.SelectMany(CreateOrderItems) ?? Enumerable.Empty<Item>();
        /// <summary>
        /// Because this is an iterator, the NotSupportedException for an unknown item type is
        /// raised while GetOrderItems is being enumerated, not when it is called.
        /// </summary>
        private static IEnumerable<Item> CreateOrderItems(IOrderRootItem orderItem)
        {
            // The type checks run product, then compound, then service, and the first match
            // decides.
            var orderProductItem = orderItem as IOrderProductItem;
            if (orderProductItem != null)
            {
                yield return CreateProductItem(orderProductItem);
                yield break;
            }

            var compoundItem = orderItem as IOrderCompoundItem;
            if (compoundItem != null)
            {
                yield return CreateCompoundPrimaryItem(compoundItem);

                if (compoundItem.SecondaryComponent != null)
                {
                    yield return CreateCompoundSecondaryItem(compoundItem);
                }

                yield break;
            }

            var serviceItem = orderItem as IOrderServiceItem;
            if (serviceItem != null)
            {
                yield return CreateServiceItem(serviceItem);
                yield break;
            }
            else
            {
                throw new NotSupportedException($"{orderItem.GetType().Name} {Language.NotSupported}.");
            }
        }

        private static Item CreateProductItem(IOrderProductItem productItem)
        {
            // The null test on the nomenclature code comes before IsMarked, so modifiers without a
            // code are skipped instead of being dereferenced.
            var mods = productItem.AssignedModifiers
                 .Where(x => x.Product.OuterEconomicActivityNomenclatureCode != null
                     && x.CommodityMark != null
                     && x.Product.Price == 0
                     && x.Product.OuterEconomicActivityNomenclatureCode.IsMarked)
                 .SelectMany(CreateModifier)
                 .ToList();

            return CreateItem(productItem.Id, mods);
        }

        private static Item CreateCompoundPrimaryItem(IOrderCompoundItem compoundItem)
        {
            var comp = compoundItem.PrimaryComponent;
            // The compound item's common modifiers go to the primary Item only, so their marks are
            // not repeated on the secondary one.
            var mods = comp.Modifiers
                .Concat(compoundItem.CommonModifiers)
                .Where(x => x.Product.OuterEconomicActivityNomenclatureCode != null && x.CommodityMark != null &&
                        x.Product.Price == 0 && x.Product.OuterEconomicActivityNomenclatureCode.IsMarked)
                .SelectMany(CreateModifier)
                .ToList();

            // Keyed by the order item Id, as product and service items are, so a sale of the
            // compound item finds its marks.
            return CreateItem(compoundItem.Id, mods);
        }

        private static Item CreateCompoundSecondaryItem(IOrderCompoundItem compoundItem)
        {
            var comp = compoundItem.SecondaryComponent;
            var mods = comp.Modifiers
                .Where(x => x.Product.OuterEconomicActivityNomenclatureCode != null && x.CommodityMark != null && x.Product.Price == 0 && x.Product.OuterEconomicActivityNomenclatureCode.IsMarked)
                .SelectMany(CreateModifier)
                .ToList();

            // Unlike the other Items, this one is keyed by the secondary component's product Id,
            // not by an order item Id.
            return CreateItem(comp.Product.Id, mods);
        }

        private static Item CreateServiceItem(IOrderServiceItem serviceItem)
        {
            // Services get an Item with an empty, non-null modifier list, so readers can iterate
            // Modifiers directly.
            return CreateItem(serviceItem.Id, new List<Modifier>());
        }

        /// <summary>
        /// Yields exactly one Modifier per input, pairing the modifier's Id with its CommodityMark.
        /// </summary>
        private static IEnumerable<Modifier> CreateModifier(IOrderModifierItem mod)
        {
            yield return new Modifier(mod.Id, mod.CommodityMark);
        }

        private static Item CreateItem(Guid productId, List<Modifier> modifiers)
        {
            return new Item(productId, modifiers);
        }
    }
}
