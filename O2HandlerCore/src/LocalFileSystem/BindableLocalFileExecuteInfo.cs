/*
 * Turns a stored launch description into a ProcessStartInfo, with each text field held as a
 * BindableString template. Binding never changes an instance: Bind returns a new one whose
 * templates have been bound to one node array, and Bind with a jagged array chains one round per
 * inner array. The final expansion runs through the resolver only when ToProcessStartInfo,
 * FilePath or Arguments is read. ToLocalFileExecuteInfo turns the current templates back into a
 * plain description.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using O2Lib;

namespace O2Handler.LocalFileSystem
{
	class BindableLocalFileExecuteInfo
	{
		private NodeResolver resolver;
		private BindableString filePath;
		private BindableString arguments;
		private BindableString verb;
		private BindableString userName;
		private BindableString password;
		private BindableString workingDirectory;
		private bool useShellExecute;
		private ProcessWindowStyle windowStyle;

		/// <summary>
		/// Only the public constructor calls this, and that constructor then sets the resolver, so
		/// no usable instance lacks one.
		/// </summary>
		private BindableLocalFileExecuteInfo(LocalFileExecuteInfo info)
		{
			if (info == null)
			{
				throw new ArgumentNullException("info");
			}
			this.filePath = new BindableString(info.FilePath);
			this.arguments = new BindableString(info.Arguments);
			this.verb = new BindableString(info.Verb);
			this.userName = new BindableString(info.UserName);
			this.password = new BindableString(info.Password);
			this.workingDirectory = new BindableString(info.WorkingDirectory);
			this.useShellExecute = info.UseShellExecute;
			this.windowStyle = info.WindowStyle;
		}
		public BindableLocalFileExecuteInfo(NodeResolver resolver, LocalFileExecuteInfo info)
			: this(info)
		{
			if (resolver == null)
			{
				throw new ArgumentNullException("resolver");
			}
			this.resolver = resolver;
		}
		/// <summary>
		/// Copies the resolver and the two non-text settings unchanged, and binds every template
		/// against the same nodes.
		/// </summary>
		private BindableLocalFileExecuteInfo(NodeResolver resolver, BindableLocalFileExecuteInfo info, INode[] nodes)
		{
			this.resolver = resolver;
			this.filePath = resolver.BindExpression(info.filePath, nodes);
			this.arguments = resolver.BindExpression(info.arguments, nodes);
			this.verb = resolver.BindExpression(info.verb, nodes);
			this.userName = resolver.BindExpression(info.userName, nodes);
			this.password = resolver.BindExpression(info.password, nodes);
			this.workingDirectory = resolver.BindExpression(info.workingDirectory, nodes);
			this.useShellExecute = info.useShellExecute;
			this.windowStyle = info.windowStyle;
		}
		public ProcessStartInfo ToProcessStartInfo()
		{
			ProcessStartInfo info = new ProcessStartInfo();
			info.FileName = this.FilePath;
			info.Arguments = this.Arguments;
			info.Verb = this.resolver.ExpandExpression(this.verb);
			info.UserName = this.resolver.ExpandExpression(this.userName);
			// The password is expanded to plain text and then copied character by character into a
			// SecureString.
			info.Password = this.ToSecureString(this.resolver.ExpandExpression(this.password));
			info.WorkingDirectory = this.resolver.ExpandExpression(this.workingDirectory);
			// When the working directory expands to an empty string, the directory of the expanded
			// file name is used instead.
			if (info.WorkingDirectory == string.Empty)
			{
				info.WorkingDirectory = Path.GetDirectoryName(info.FileName);
			}
			info.UseShellExecute = this.useShellExecute;
			info.WindowStyle = this.windowStyle;
			return info;
		}
		public string Arguments
		{
			get
			{
				return this.resolver.ExpandExpression(this.arguments);
			}
		}
		public string FilePath
		{
			get
			{
				return this.resolver.ExpandExpression(this.filePath);
			}
		}
		private SecureString ToSecureString(string input)
		{
			SecureString str = new SecureString();
			foreach (char ch in input)
			{
				str.AppendChar(ch);
			}
			return str;
		}
		public BindableLocalFileExecuteInfo Bind(INode[] nodes)
		{
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}
			return new BindableLocalFileExecuteInfo(this.resolver, this, nodes);
		}
		/// <summary>
		/// Applies each inner array in turn, so the result of one round is bound again by the next;
		/// an empty outer array returns this same instance.
		/// </summary>
		public BindableLocalFileExecuteInfo Bind(INode[][] nodes)
		{
			BindableLocalFileExecuteInfo info = this;
			foreach (var arr in nodes)
			{
				info = info.Bind(arr);
			}
			return info;
		}
		/// <summary>
		/// Concatenating with an empty string calls ToString on each template, and a null field
		/// becomes an empty string.
		/// </summary>
		public LocalFileExecuteInfo ToLocalFileExecuteInfo()
		{
			return new LocalFileExecuteInfo()
			{
				FilePath = ""+this.filePath,
				Arguments = ""+this.arguments,
				Verb = ""+this.verb,
				UserName = ""+this.userName,
				Password = ""+this.password,
				WorkingDirectory = ""+this.workingDirectory,
				UseShellExecute = this.useShellExecute,
				WindowStyle = this.windowStyle,
			};
		}
	}
}
