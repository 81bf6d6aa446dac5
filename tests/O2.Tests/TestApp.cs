using System;
using System.IO;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib.Threading;
using O2Handler;
using O2Lib;
using O2Lib.Components;

// The module, property and method registries are static, filled once as the program does.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace O2.Tests
{
	/// <summary>
	/// Joins the parts as Program.OnInit does: the module assemblies first, then the properties
	/// and methods, then a RootNsLookup on a background pool with a main thread.
	/// </summary>
	static class TestApp
	{
		static readonly Lazy<IBGThreads> bg = new Lazy<IBGThreads>(() =>
		{
			// Once for all tests, as Program fills the registries once.
			ExtensionModuleAssemblies.Set(new[]
			{
				typeof(INode).Assembly,
				typeof(AsmKeyOfCore).Assembly,
				typeof(AppArgs).Assembly,
			});
			NodeProperties.Register(typeof(NodeProperties_O2Handler));
			NodeProperties.Register(typeof(NodeProperties_O2Lib_Wpf));
			NodeMethods.Register(typeof(NodeMethods_O2HandlerCore));
			return new BGThreads(WpfThread.Create());
		});

		public static RootNsLookup CreateRoot()
		{
			return new RootNsLookup(bg.Value);
		}

		public static string CreateTempFolder()
		{
			var path = Path.Combine(Path.GetTempPath(), "O2Tests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
