using System;
using System.IO;
using FrozenLib.Framework.ExtensionModule;
using FrozenLib.Threading;
using O2Handler;
using O2Lib;
using O2Lib.Components;

namespace O2.Tests
{
	/// <summary>
	/// Joins the parts as Program.OnInit does: the module assemblies first, then the core's
	/// properties and methods, then a RootNsLookup on a background pool with a main thread.
	/// </summary>
	static class CoreApp
	{
		static readonly Lazy<IBGThreads> bg = new Lazy<IBGThreads>(() =>
		{
			// Once for all tests: the registries are static and Program fills them once.
			ExtensionModuleAssemblies.Set(new[]
			{
				typeof(INode).Assembly,
				typeof(AsmKeyOfCore).Assembly,
				typeof(AppArgs).Assembly,
			});
			NodeProperties.Register(typeof(NodeProperties_O2HandlerCore));
			NodeMethods.Register(typeof(NodeMethods_O2HandlerCore));
			return new BGThreads(WpfThread.Create());
		});

		public static RootNsLookup CreateRoot()
		{
			return new RootNsLookup(bg.Value);
		}

		public static string CreateTempFolder()
		{
			var path = Path.Combine(Path.GetTempPath(), "O2CoreTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
