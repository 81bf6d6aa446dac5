/*
 * Tests the background value loaders. AsyncNodePropertyTextLoader reads a command node's
 * LinkTarget property as text on the resolver's BG runner and raises Loaded on its owner thread.
 * AsyncValueLoader<int> runs its function in the background and keeps the result for GetValue.
 * Each test starts the load with TryGetValue, waits up to 20 seconds on a ManualResetEventSlim
 * that Loaded sets, then reads the value.
 */
using System;
using System.Threading;
using O2Handler.CommandDatabase;
using O2Handler.Components;
using O2Handler.Namespaces;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	/// <summary>
	/// A node property read as text off the UI thread, as the command list's link-target column
	/// reads it through AsyncNodePropertyTextLoader.
	/// </summary>
	public class JobPropertyLoaderTests
	{
		[Fact]
		public void LinkTargetTextLoadsInTheBackgroundAndLoadedRunsOnTheOwner()
		{
			var root = TestApp.CreateRoot();
			var resolver = root.Resolver;
			var db = new CmdDB(new CmdDBXml());
			root.AddNamespace(db);
			var targetId = UriNs.UriToNodeId("http://example.com/tool");
			var cmd = db.Root.CreateSubNode("Tool", targetId);
			// The loader should produce the target node's LocationFullName, which for this URI
			// node contains the host and path.
			var expected = NodeProperties.LocationFullName.Resolve(resolver, resolver.GetNodeById(targetId));
			Assert.Contains("example.com/tool", expected);

			var loader = new AsyncNodePropertyTextLoader(resolver.BG, NodeProperties.LinkTarget, resolver, cmd);
			var onOwner = false;
			using (var loaded = new ManualResetEventSlim())
			{
				loader.Loaded += (sender, e) =>
				{
					// This is recorded inside the handler so that the assertion below tests the
					// thread Loaded ran on.
					onOwner = resolver.BG.Owner.CanAccess;
					loaded.Set();
				};
				// The first read starts the background load; Loaded tells the owner thread.
				loader.TryGetValue();
				Assert.True(loaded.Wait(TimeSpan.FromSeconds(20)));
			}
			Assert.True(onOwner);
			Assert.Equal(expected, loader.TryGetValue());
			Assert.Equal(expected, loader.GetValue());
			loader.Dispose();
		}

		[Fact]
		public void AValueLoadedInTheBackgroundIsNotLoadedAgainByGetValue()
		{
			var bg = TestApp.CreateRoot().Resolver.BG;
			var loads = 0;
			// Interlocked.Increment returns the new count, so the first load yields 1 and any
			// second load would yield 2.
			var loader = new AsyncValueLoader<int>(bg, () => Interlocked.Increment(ref loads));
			using (var loaded = new ManualResetEventSlim())
			{
				loader.Loaded += (sender, e) => loaded.Set();
				loader.TryGetValue();
				Assert.True(loaded.Wait(TimeSpan.FromSeconds(20)));
			}
			Assert.Equal(1, loader.GetValue());
			Assert.Equal(1, loads);
		}
	}
}
