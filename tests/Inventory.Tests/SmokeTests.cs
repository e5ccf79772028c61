using Inventory.Common.InventoryInformation;
using Xunit;
namespace Inventory.Tests
{
	public class SmokeTests
	{
		[Fact]
		public void Smoke()
		{
			var s = new Stores();
			var item = new InventoryItem { Name = "Bolt", Number = "B1", UnitPrice = 1.25M };
			s.Inventory.Save(item);
			Assert.Equal(1.25M, s.Inventory.GetItem(item.Id).UnitPrice);
		}
	}
}
