/*
 * Entity Framework 6 context that reads and writes the ERP core tables through a connection
 * supplied by the caller. It exposes one DbSet per mapped entity across contacts, employees,
 * customers, suitors, products, delivery and payment conditions, external orders and
 * configuration. OnModelCreating builds the model from fluent configuration classes, each mapping
 * an entity onto an existing table. Because the initializer is switched off, the context expects
 * that schema to exist and never creates or migrates it.
 */
using System.Data.Common;

using System.Data.Entity;

using System.Data.Entity.SqlServer;




using Welrotix.Erp.Core.Modules.Contacts.Entities;



namespace Welrotix.Erp.Core.Data
{
	/// <summary>
	/// Context for all Core classes
	/// </summary>
	public class CoreDataContext : DbContext
	{
		/// <summary>
		/// Passing false for contextOwnsConnection means disposing the context leaves the
		/// connection alone. The caller must keep the connection usable while the context lives and
		/// dispose it afterwards.
		/// </summary>
		public CoreDataContext(DbConnection connection) : base(connection, false)
		{
			// The result is discarded. Touching SqlProviderServices.Instance creates a hard
			// reference to the EntityFramework.SqlServer assembly, so that assembly is deployed
			// with the build.
			SqlProviderServices.Instance.ToString();
			// SetInitializer is static per context type, so repeating it in each constructor does
			// no harm. Null means EF runs no database check, creation or migration.
			Database.SetInitializer<CoreDataContext>(null);
		}

	
		// ContactManager module
		#region Contact

		public DbSet<ContactItem> ContactItems { get; set; }
		/// <summary>
		/// Backed by BAS_CUSTOMERS_CONTACTS through ContactPersonItemTypeConfiguration, with
		/// columns named differently from the properties.
		/// </summary>
		public DbSet<ContactPersonItem> ContactPersonItems { get; set; }
	

		#endregion

		// Employee module
		#region Employee

		public DbSet<Modules.Employees.Entities.Employee> Employees { get; set; }
		public DbSet<Modules.Employees.Entities.EmployeeMobileAccess> EmployeesMobileAccess { get; set; }

		#endregion

		// Customer module
		#region Customer
		public DbSet<Modules.Customers.Entities.Customer> Customers { get; set; }
		public DbSet<Modules.Customers.Entities.CustomerContactPerson> CustomerContactPersons { get; set; }
		public DbSet<Modules.Customers.Entities.CustomerMailingAddress> CustomerMailingAddresses { get; set; }

		#endregion

		// Suitor module
		#region Suitor
		public DbSet<Modules.Suitors.Entities.Suitor> Suitors { get; set; }
		public DbSet<Modules.Suitors.Entities.SuitorContactPerson> SuitorContactPersons { get; set; }

		#endregion

		// Products module
		#region Products
		public DbSet<Modules.Products.Entities.Product> Products { get; set; }
		public DbSet<Modules.Products.Entities.ProductPrice> ProductPrices { get; set; }
		public DbSet<Modules.Products.Entities.Pricelist> Pricelists { get; set; }
		#endregion

		// DeliveryConditions module
		#region Delivery conditions
		public DbSet<Modules.DeliveryConditions.Entities.DeliveryCondition> DeliveryConditions { get; set; }
		#endregion

		// PaymentConditions module
		#region PaymentConditions
		public DbSet<Modules.PaymentConditions.Entities.PaymentCondition> PaymentConditions { get; set; }
		#endregion

		#region External Orders (suitor clipbords)
		public DbSet<Modules.ExternalOrders.Entities.ExternalOrder> ExternalOrders { get; set; }
		public DbSet<Modules.ExternalOrders.Entities.ExternalOrderPosition> ExternalOrderPositions { get; set; }
		#endregion
		#region Global Configurations

		public DbSet<Modules.GlobalConfigurations.ValueObjects.GlobalConfiguration> GlobalConfigurations { get; set; }


		#endregion

		#region SystemOptions

		public DbSet<Modules.GlobalConfigurations.Entities.SystemOption> SystemOptions { get; set; }


		#endregion

		/// <summary>
		/// EF6 calls this once per context type and caches the resulting model for the process, so
		/// changes to the configurations only apply after a restart.
		/// </summary>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Configurations.Add(new Modules.Contacts.Data.ContactItemTypeConfiguration());
			modelBuilder.Configurations.Add(new Modules.Contacts.Data.ContactPersonItemTypeConfiguration());
			

			modelBuilder.Configurations.Add(new Modules.Employees.Data.EmployeeTypeConfiguration());
			modelBuilder.Configurations.Add(new Modules.Employees.Data.EmployeeMobileAccessTypeConfiguration());

			modelBuilder.Configurations.Add(new Modules.Customers.Data.CustomerTypeConfiguration());
			modelBuilder.Configurations.Add(new Modules.Customers.Data.CustomerContactPersonTypeConfiguration());
			modelBuilder.Configurations.Add(new Modules.Customers.Data.CustomerMailingAddressTypeConfiguration());

			modelBuilder.Configurations.Add(new Modules.Suitors.Data.SuitorTypeConfiguration());
			modelBuilder.Configurations.Add(new Modules.Suitors.Data.SuitorContactPersonTypeConfiguration());

			modelBuilder.Configurations.Add(new Modules.Products.Data.ProductTypeConfiguration());
			modelBuilder.Configurations.Add(new Modules.Products.Data.ProductPriceTypeConfiguration());

			modelBuilder.Configurations.Add(new Modules.Products.Data.PricelistTypeConfiguration());
			// ProductCategory gets a mapping but no DbSet. It is still part of the model and can
			// be reached through Set or navigation properties.
			modelBuilder.Configurations.Add(new Modules.Products.Data.ProductCategoryTypeConfiguration());

			modelBuilder.Configurations.Add(new Modules.DeliveryConditions.Data.DeliveryConditionTypeConfiguration());
            modelBuilder.Configurations.Add(new Modules.PaymentConditions.Data.PaymentConditionTypeConfiguration());

			modelBuilder.Configurations.Add(new Modules.ExternalOrders.Data.ExternalOrderTypeConfiguration());
			modelBuilder.Configurations.Add(new Modules.ExternalOrders.Data.ExternalOrderPositionTypeConfiguration());

			modelBuilder.Configurations.Add(new Modules.GlobalConfigurations.Data.GlobalConfigurationTypeConfiguration());
			modelBuilder.Configurations.Add(new Modules.GlobalConfigurations.Data.SystemOptionTypeConfiguration());

			// The base call comes last, after all configurations are registered.
			base.OnModelCreating(modelBuilder);
		}

	}
}
