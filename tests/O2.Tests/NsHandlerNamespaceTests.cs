/*
 * Tests two handler namespaces through a fresh resolver. The process namespace lists running
 * processes and resolves an id built from a process id into a ProcessNode carrying the process's
 * name, main module path and a temporary flag. The clock namespace is a non-folder node whose Open
 * runs without raising Error.
 */
using System;
using System.Diagnostics;
using System.Linq;
using O2Handler.Namespaces;
using O2Handler.VisualTools;
using O2Lib;
using Xunit;

namespace O2.Tests
{
	public class NsHandlerNamespaceTests
	{
		[Fact]
		public void ProcessesListThisProcessWhichIsFoundByItsId()
		{
			var resolver = TestApp.CreateRoot().Resolver;
			var self = Process.GetCurrentProcess();

			var processes = resolver.GetNodeById(ProcessNs.NamespaceId);
			var listed = processes.GetFolder(DateTime.MinValue).Nodes.Single(i => i.Id == ProcessNs.ProcessIdToNodeId(self.Id));
			Assert.Equal(self.ProcessName, listed.Name);

			var found = resolver.GetNodeById(ProcessNs.ProcessIdToNodeId(self.Id));
			Assert.IsType<ProcessNode>(found);
			Assert.Equal(self.ProcessName, found.Name);
			Assert.Equal(self.MainModule.FileName, (string)NodeProperties.FilePath.GetValue(found));
			Assert.True(NodeProperties.IsTemporary.GetValue(found));
			// Only decimal ids of running processes name a process.
			Assert.Null(resolver.GetDeepNode(processes, "self"));
			// Here int.MaxValue is used as the id of no running process.
			Assert.Null(resolver.GetNodeById(ProcessNs.ProcessIdToNodeId(int.MaxValue)));
		}

		[Fact]
		public void ClockIsANonFolderNamespaceWhoseOpenDoesNothing()
		{
			var resolver = TestApp.CreateRoot().Resolver;

			var clock = resolver.GetNodeById(ClockNs.NamespaceId);
			Assert.IsType<ClockNs>(clock);
			Assert.Equal(FolderLevels.NonFolder, clock.FolderLevel);
			var errors = 0;
			// Open is resolved with no argument groups, so the clock alone is its target.
			var open = resolver.ResolveMethod(clock, NodeMethods.Open, new INode[0][]);
			open.Error += (sender, e) => errors++;
			open.Invoke();
			Assert.Equal(0, errors);
		}
	}
}
