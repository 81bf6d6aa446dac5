using System.Linq;
using FrozenLib.Collections;
using O2Handler.Wpf.Common;
using Xunit;

namespace O2.Tests
{
	public class WpfSlipTests
	{
		/// <summary>
		/// A set that already holds items when it is bound shows them in the collection at once.
		/// </summary>
		[Fact]
		public void BindCopiesItemsAlreadyInTheSource()
		{
			var list = NotifySetSourceBinder.Bind(new FixedNotifySet<string>("A", "B"));
			Assert.Equal(new[] { "A", "B" }, list.OrderBy(s => s).ToArray());
		}
	}
}
