using System.IO;
using FrozenLib.IO;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class O2LibNodeIdTests
	{
		[Fact]
		public void NodeIdSurvivesTextAndXmlFileRoundTrip()
		{
			var id = NodeId.Root["Cmd"].CreateSubId("a<&>", NodeId.Create("x"), NodeId.Root["y"]);
			Assert.Equal("root/Cmd/a<&>{x,root/y}", id.ToString());

			// As an id name holds it (one line of XML text).
			var fromText = IOUtility.LoadFromString<NodeIdXml>(IOUtility.SaveToString(id.ToXml())).ToNodeId();
			Assert.Equal(id, fromText);
			Assert.Equal(id.GetHashCode(), fromText.GetHashCode());
			Assert.Equal(2, fromText.Depth);
			Assert.Equal("Cmd", fromText.Namespace);

			// As the program saves its files.
			var path = Path.Combine(Path.GetTempPath(), "O2LibNodeIdTests.xml");
			try
			{
				IOUtility.SaveTo(NodeId.Root["Cmd"].ToXml(), LocalPath.Parse(path));
				var fromFile = IOUtility.LoadFrom<NodeIdXml>(LocalPath.Parse(path)).ToNodeId();
				Assert.Equal(NodeId.Root["Cmd"], fromFile);
				Assert.NotEqual(id, fromFile);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
