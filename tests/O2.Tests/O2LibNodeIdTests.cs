/*
 * Round-trips a NodeId through its text form, an XML string and an XML file.
 */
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
			// The id holds a name with XML-special characters and two sub ids, one of them rooted,
			// so both escaping and nesting are exercised.
			var id = NodeId.Root["Cmd"].CreateSubId("a<&>", NodeId.Create("x"), NodeId.Root["y"]);
			Assert.Equal("root/Cmd/a<&>{x,root/y}", id.ToString());
			// A null sub id prints as an empty slot after the comma.
			Assert.Equal("root/Cmd/a{x,}", NodeId.Root["Cmd"].CreateSubId("a", NodeId.Create("x"), null).ToString());

			// As an id name holds it (one line of XML text).
			var fromText = IOUtility.LoadFromString<NodeIdXml>(IOUtility.SaveToString(id.ToXml())).ToNodeId();
			Assert.Equal(id, fromText);
			Assert.Equal(id.GetHashCode(), fromText.GetHashCode());
			// Depth 2 and namespace Cmd show that the parsed id keeps the root/Cmd/a structure.
			Assert.Equal(2, fromText.Depth);
			Assert.Equal("Cmd", fromText.Namespace);

			// As the program saves its files.
			var dir = TestApp.CreateTempFolder();
			try
			{
				var path = LocalPath.Parse(Path.Combine(dir, "nodeid.xml"));
				IOUtility.SaveTo(NodeId.Root["Cmd"].ToXml(), path);
				var fromFile = IOUtility.LoadFrom<NodeIdXml>(path).ToNodeId();
				Assert.Equal(NodeId.Root["Cmd"], fromFile);
				Assert.NotEqual(id, fromFile);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
