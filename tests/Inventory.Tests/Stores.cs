/*
 * Gives each test its own single-user persistence stores in a fresh folder under one temporary
 * root. The static constructor points the AppDomain's DataDirectory at that root, so Db, a
 * relative name, lands inside the instance's folder. Passing migrate as false lets a test call
 * Migrate itself.
 */
using System;
using System.IO;
using Inventory.Persistence.SingleUser;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Inventory.Tests
{
	/// <summary>
	/// The stores as PersistenceContainer.LoadForSingleUser sets them up, in a fresh folder under
	/// the AppDomain's data directory, after MigrationRunner.Run.
	/// </summary>
	internal sealed class Stores
	{
		/// <summary>
		/// Created once per test run; each instance adds its own subfolder here.
		/// </summary>
		private static readonly string Root = Directory.CreateTempSubdirectory("inventory-tests").FullName;

		static Stores()
		{
			AppDomain.CurrentDomain.SetData("DataDirectory", Root);
		}

		public Stores(bool migrate = true)
		{
			// The N format gives 32 hex digits without dashes, so the name is usable in paths.
			this.Name = Guid.NewGuid().ToString("N");
			this.Folder = Path.Combine(Root, this.Name);
			Directory.CreateDirectory(this.Folder);
			if (migrate)
			{
				this.Migrate();
			}
		}

		public string Name { get; private set; }
		public string Folder { get; private set; }

		/// <summary>The database's name relative to the data directory.</summary>
		public string Db { get { return Path.Combine(this.Name, "db.db"); } }
		public string OptionsFile { get { return Path.Combine(this.Folder, "options.xml"); } }

		public void Migrate()
		{
			// Runs before the constructors below, so the stores open an already migrated database
			// and options file.
			MigrationRunner.Run(this.Db, this.OptionsFile);
			this.Inventory = new InventoryPersistence(this.Db);
			this.Options = new OptionsPersistence(this.OptionsFile);
			this.Customer = new CustomerPersistence(this.Db);
			// Takes the customer, options and inventory stores, so those are built first.
			this.Transaction = new TransactionPersistence(this.Db, Path.Combine(this.Folder, "invoices"), this.Customer, this.Options, this.Inventory);
			this.Wip = new WorkInProgressPersistence(Path.Combine(this.Folder, "wip"));
		}

		public InventoryPersistence Inventory { get; private set; }
		public OptionsPersistence Options { get; private set; }
		public CustomerPersistence Customer { get; private set; }
		public TransactionPersistence Transaction { get; private set; }
		public WorkInProgressPersistence Wip { get; private set; }
	}
}
