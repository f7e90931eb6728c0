/*
 * Holds the header of an external order: an optional customer, purchase date, delivery and payment
 * conditions, optional net and gross totals, a numeric order type and the list of its positions.
 */
using System;
using System.Collections.Generic;

namespace Welrotix.Erp.Core.Modules.ExternalOrders.Entities
{
    public class ExternalOrder
    {
        public int Id { get; set; }
        public int? CustomerId { get; set; }
        public DateTime PurchaseDate { get; set; }
        public string DeliveryCondition { get; set; }
        public string PaymentCondition { get; set; }
        public decimal? TotalNet { get; set; }
        public decimal? TotalGross { get; set; }
        public int OrderType { get; set; }
        public List<ExternalOrderPosition> Positions { get; set; }
    }
}
