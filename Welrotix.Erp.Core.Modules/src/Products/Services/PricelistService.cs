/*
 * Selects which of a product's prices apply to a customer by choosing one price list and keeping
 * that list's customer-specific and general entries. Customer id -100 marks general prices and
 * price list 0 is the fallback list.
 */
using Welrotix.Erp.Core.Modules.Customers.Entities;
using Welrotix.Erp.Core.Modules.Products.Entities;
using Welrotix.Erp.Foundation.Exceptions;
using System.Collections.Generic;

namespace Welrotix.Erp.Core.Modules.Products.Services
{
    public class PricelistService
    {
        public IEnumerable<ProductPrice> GetPrices(Customer customer, Product product)
        {
            // Both a null product and a null price list are rejected with
            // HttpArgumentNullException; an empty price list just yields an empty result.
            if(product == null)
            {
                throw new HttpArgumentNullException("product");
            }

            if(product.Prices == null)
            {
                throw new HttpArgumentNullException("product.prices");
            }

            var results = new List<ProductPrice>();

            // fallback all unspecified prices to pricelist 0
            int? customerPriceListId = 0;
            int customerId = -100;

            // check if this customer has individual prices
            if (customer != null)
            {
                customerId = customer.Id;
                // Example: customer 5 with PriceListId 3 keeps list 3 only if some price has
                // CustomerId 5 and PriceListId 3; a list holding only general prices still falls
                // back to 0.
                customerPriceListId = customer.PriceListId ?? 0;

                // there are no individual prices for this customer, fall back to pricelist 0
                if (product.Prices.Find(price => price.PriceListId == customerPriceListId && price.CustomerId == customerId) == null)
                {
                    customerPriceListId = 0;
                }
            }

            // remove invalid prices
            foreach (var price in product.Prices)
            {
                // Continuing the example with list 3 kept, prices (5,3) and (-100,3) are returned.
                // Without a customer both tests reduce to CustomerId -100 and list 0.
                if((price.CustomerId == customerId && price.PriceListId == customerPriceListId) || 
                    (price.CustomerId == -100 && price.PriceListId == customerPriceListId))
                {
                    results.Add(price);
                }
            }

            return results;
        }
    }
}
