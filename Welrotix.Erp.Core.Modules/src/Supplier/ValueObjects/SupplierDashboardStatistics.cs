namespace Welrotix.Erp.Core.Modules.Supplier.ValueObjects
{
    /// <summary>
    /// Top-purchase entry of a supplier for one year.
    /// </summary>
    public class SupplierDashboardInfo
    {
        public string Name { get; set; }
        public decimal? Amount { get; set; }
        public int? PurchaseCount { get; set; }
    }

    /// <summary>
    /// The supplier with the best delivery punctuality; Accuracy is a percentage.
    /// </summary>
    public class SupplierAccuracyInfo
    {
        public string Name { get; set; }
        public decimal? Accuracy { get; set; }
    }

    public class SupplierDashboardStatistics
    {
        /// <summary>
        /// The entries are created up front so the service can assign their fields directly.
        /// </summary>
        public SupplierDashboardStatistics()
        {
            TopSupplierCurrentYear = new SupplierDashboardInfo();
            TopSupplierLastYear = new SupplierDashboardInfo();
            AccuratestSupplier = new SupplierAccuracyInfo();
        }

        public int? Count { get; set; }
        public int? NewSupplierWithPurchase { get; set; }
        public int? SupplierWithPurchasesCurrentYear { get; set; }
        public SupplierDashboardInfo TopSupplierCurrentYear { get; set; }
        public SupplierDashboardInfo TopSupplierLastYear { get; set; }
        public SupplierAccuracyInfo AccuratestSupplier { get; set; }
    }
}
