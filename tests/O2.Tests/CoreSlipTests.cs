/*
 * A user name with an argument slot makes the execute info need binding, while a plain tool with
 * empty arguments does not.
 */
using O2Handler.LocalFileSystem;
using Xunit;

namespace O2.Tests
{
	public class CoreSlipTests
	{
		[Fact]
		public void AUserNameThatTakesAnArgumentMustBeBound()
		{
			var info = LocalFileExecuteInfo.FromBindableStrings("tool", "");
			Assert.False(info.IsMustBind());

			info.UserName = "{1}";
			Assert.True(info.IsMustBind());
		}
	}
}
