/*
 * Data holder for a delivery condition: an id, a label, and texts for offers, orders and delivery
 * notes.
 */
namespace Welrotix.Erp.Core.Modules.DeliveryConditions.Entities
{
    public class DeliveryCondition
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public string OfferText { get; set; }
        public string OrderText { get; set; }
        public string DeliveryNoteText { get; set; }
    }
}
