using System;
using System.IO;
using System.Linq;
using O2Handler.LocalFileSystem;
using O2Handler.Namespaces;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class NsVariablesTests
	{
		[Fact]
		public void VariablesListO2VariablesAndTheEnvironmentAndFindAnEnvironmentVariableByName()
		{
			var dir = TestApp.CreateTempFolder();
			const string name = "O2TESTS_NS_VAR";
			Environment.SetEnvironmentVariable(name, dir);
			try
			{
				var resolver = TestApp.CreateRoot().Resolver;
				var variables = resolver.GetNodeById(VariablesNs.NamespaceId);

				var listed = variables.GetFolder(DateTime.MinValue).Nodes;
				Assert.Equal(new[] { "", "Env", "Folders", "UserName", "O2UserFolder", "O2ExeFolder", "O2ResourceFolder", "O2Root", "Architecture" },
					listed.Select(i => i.Name).ToArray());
				Assert.Equal(NodeId.Root, NodeProperties.LinkTarget.GetValue(listed[0]));
				Assert.Equal(Environment.UserName, NodeProperties.Value.GetValue(listed[3]));
				Assert.Equal("UserName = " + Environment.UserName, NodeProperties.ClipboardText.GetValue(listed[3]));

				// The environment as a folder: a value naming an existing folder links to it.
				var env = listed[1];
				var listedVar = env.GetFolder(DateTime.MinValue).Nodes.Single(i => i.Name == name);
				Assert.Equal(dir, NodeProperties.Value.GetValue(listedVar));
				Assert.Equal(LocalFileRoot.FromFilePath(dir), NodeProperties.LinkTarget.GetValue(listedVar));

				// The special folders, one node each, valued by their paths.
				var folders = listed[2].GetFolder(DateTime.MinValue).Nodes;
				Assert.Equal(Enum.GetValues(typeof(Environment.SpecialFolder)).Length, folders.Length);
				var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				var profileNode = folders.First(i => i.Name == "UserProfile");
				Assert.Equal(profile, NodeProperties.Value.GetValue(profileNode));

				// By name, bare or in percent signs, and by id.
				Assert.Equal(dir, NodeProperties.Value.GetValue(resolver.GetDeepNode(variables, "Env/%" + name + "%")));
				var byId = resolver.GetNodeById(VariablesNs.NamespaceId.CreateSubId("Env").CreateSubId(name));
				Assert.Equal(listedVar.Id, byId.Id);
				Assert.Equal(dir, NodeProperties.Value.GetValue(byId));
				// An undefined name in percent signs stays as typed; a bare one is not found.
				Assert.Equal("%O2TESTS_NONE%", NodeProperties.Value.GetValue(resolver.GetDeepNode(env, "%O2TESTS_NONE%")));
				Assert.Null(resolver.GetDeepNode(env, "O2TESTS_NONE"));
			}
			finally
			{
				Environment.SetEnvironmentVariable(name, null);
				Directory.Delete(dir, true);
			}
		}
	}
}
