// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FrozenLib.IO
{
	/// <summary>
	/// An absolute local file-system path, kept in full form without a trailing separator (a root
	/// keeps its own, as "C:\" or "/"). Converts to its string implicitly; equal paths compare
	/// without case on Windows.
	/// </summary>
	public sealed class LocalPath : IEquatable<LocalPath>
	{
		static readonly bool isWindows = Path.DirectorySeparatorChar == '\\';
		static readonly StringComparer comparer = isWindows ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
		static readonly char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

		readonly string value;

		LocalPath(string fullPath)
		{
			value = fullPath;
		}

		#region Parse

		/// <summary>
		/// Throws ArgumentException when the text is not an absolute local path.
		/// </summary>
		public static LocalPath Parse(string path)
		{
			if (path == null) throw new ArgumentNullException("path");
			var result = TryParse(path);
			if (result == null) throw new ArgumentException(string.Format("\"{0}\" is not an absolute local path.", path), "path");
			return result;
		}

		/// <summary>
		/// Null when the text is not an absolute local path ("C:\...", "C:", "\\server\share\..."
		/// on Windows, "/..." elsewhere); relative names, URIs and bad characters give null.
		/// </summary>
		public static LocalPath TryParse(string path)
		{
			if (string.IsNullOrEmpty(path) || !IsAbsolute(path)) return null;
			if (path.Length == 2) path += Path.DirectorySeparatorChar;	// "C:" is the drive's root
			try
			{
				return new LocalPath(Normalize(Path.GetFullPath(path)));
			}
			catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException || ex is System.Security.SecurityException)
			{
				return null;
			}
		}

		static bool IsAbsolute(string path)
		{
			if (!isWindows) return path[0] == '/';
			if (path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]))
				return path.Length == 2 || IsSeparator(path[2]);
			return path.Length > 2 && IsSeparator(path[0]) && IsSeparator(path[1]);
		}

		static bool IsSeparator(char c)
		{
			return c == '\\' || c == '/';
		}

		static string Normalize(string fullPath)
		{
			var root = Path.GetPathRoot(fullPath);
			var trimmed = fullPath.TrimEnd(separators);
			return trimmed.Length < root.Length ? root : trimmed;
		}

		public static LocalPath FromSpecialFolder(Environment.SpecialFolder folder)
		{
			return Parse(Environment.GetFolderPath(folder));
		}

		/// <summary>
		/// A date as one path name, "yyyy-MM-dd", so names of dates sort in time order.
		/// </summary>
		public static string ToPathFromDate(DateTime date)
		{
			return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		#endregion

		#region Well-known paths

		/// <summary>
		/// The folder the program was started from (the application base directory).
		/// </summary>
		public static LocalPath ApplicationDirectory
		{
			get { return Parse(AppDomain.CurrentDomain.BaseDirectory); }
		}

		/// <summary>
		/// The program's executable file.
		/// </summary>
		public static LocalPath MainModule
		{
			get
			{
				var entry = Assembly.GetEntryAssembly();
				if (entry != null && !string.IsNullOrEmpty(entry.Location)) return Parse(entry.Location);
				using (var process = Process.GetCurrentProcess())
				{
					return Parse(process.MainModule.FileName);
				}
			}
		}

		/// <summary>
		/// The per-user folder of the program's own files: the user's application-data folder plus
		/// the program's name. Not created here; writers make it as they save.
		/// </summary>
		public static LocalPath UserDirectory
		{
			get { return FromSpecialFolder(Environment.SpecialFolder.ApplicationData)[ProgramName]; }
		}

		static string ProgramName
		{
			get
			{
				var entry = Assembly.GetEntryAssembly();
				if (entry != null) return entry.GetName().Name;
				return Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
			}
		}

		/// <summary>
		/// The root of every logical drive.
		/// </summary>
		public static IEnumerable<LocalPath> Drives
		{
			get { return Directory.GetLogicalDrives().Select(TryParse).Where(i => i != null).ToArray(); }
		}

		#endregion

		#region Names

		public string Value
		{
			get { return value; }
		}

		public override string ToString()
		{
			return value;
		}

		public static implicit operator string(LocalPath path)
		{
			return path == null ? null : path.value;
		}

		public bool IsRoot
		{
			get { return value.Length == Path.GetPathRoot(value).Length; }
		}

		public LocalPath Root
		{
			get { return new LocalPath(Path.GetPathRoot(value)); }
		}

		/// <summary>
		/// Null at a root.
		/// </summary>
		public LocalPath Parent
		{
			get { return IsRoot ? null : new LocalPath(Normalize(Path.GetDirectoryName(value))); }
		}

		/// <summary>
		/// The last name of the path; a root's name is the root itself.
		/// </summary>
		public string Name
		{
			get { return IsRoot ? value : Path.GetFileName(value); }
		}

		public string NameWithoutExtension
		{
			get { return IsRoot ? value : Path.GetFileNameWithoutExtension(value); }
		}

		/// <summary>
		/// With its dot (".lnk"), empty when there is none.
		/// </summary>
		public string Extension
		{
			get { return Path.GetExtension(value); }
		}

		/// <summary>
		/// The root first, then each name: "C:\a\b" gives "C:\", "a", "b", so joining them with
		/// Path.Combine gives the path back.
		/// </summary>
		public string[] Fragments
		{
			get
			{
				var root = Path.GetPathRoot(value);
				var names = value.Substring(root.Length).Split(separators, StringSplitOptions.RemoveEmptyEntries);
				return new[] { root }.Concat(names).ToArray();
			}
		}

		/// <summary>
		/// The child (or relative) path of the given name.
		/// </summary>
		public LocalPath this[string name]
		{
			get
			{
				if (name == null) throw new ArgumentNullException("name");
				return new LocalPath(Normalize(Path.GetFullPath(Path.Combine(value, name))));
			}
		}

		public static LocalPath operator /(LocalPath path, string name)
		{
			return path[name];
		}

		/// <summary>
		/// Appends the text to the last name: "a.xml" + ".tmp" is "a.xml.tmp".
		/// </summary>
		public static LocalPath operator +(LocalPath path, string text)
		{
			return Parse(path.value + text);
		}

		#endregion

		#region File system

		public bool IsFile
		{
			get { return File.Exists(value); }
		}

		public bool IsDirectory
		{
			get { return Directory.Exists(value); }
		}

		public bool IsExists
		{
			get { return IsFile || IsDirectory; }
		}

		public FileAttributes Attributes
		{
			get { return File.GetAttributes(value); }
		}

		public DateTime CreationTimeUtc
		{
			get { return IsDirectory ? Directory.GetCreationTimeUtc(value) : File.GetCreationTimeUtc(value); }
		}

		public DateTime LastWriteTimeUtc
		{
			get { return IsDirectory ? Directory.GetLastWriteTimeUtc(value) : File.GetLastWriteTimeUtc(value); }
		}

		/// <summary>
		/// Read lazily: an unreadable folder throws while it is enumerated.
		/// </summary>
		public IEnumerable<LocalPath> Directories
		{
			get { return Directory.EnumerateDirectories(value).Select(i => new LocalPath(i)); }
		}

		public IEnumerable<LocalPath> Files
		{
			get { return Directory.EnumerateFiles(value).Select(i => new LocalPath(i)); }
		}

		/// <summary>
		/// Deletes the file, or the folder when it is empty.
		/// </summary>
		public void Delete()
		{
			if (IsDirectory) Directory.Delete(value);
			else File.Delete(value);
		}

		public void MoveTo(LocalPath destination)
		{
			if (destination == null) throw new ArgumentNullException("destination");
			if (IsDirectory) Directory.Move(value, destination.value);
			else File.Move(value, destination.value);
		}

		/// <summary>
		/// Copies the file, overwriting the destination.
		/// </summary>
		public void CopyTo(LocalPath destination)
		{
			if (destination == null) throw new ArgumentNullException("destination");
			File.Copy(value, destination.value, true);
		}

		/// <summary>
		/// Creates the folder, with its parents, when it is missing.
		/// </summary>
		public void SetDirectoryExists()
		{
			Directory.CreateDirectory(value);
		}

		public void CreateDirectory()
		{
			SetDirectoryExists();
		}

		/// <summary>
		/// Creates an empty file; throws IOException when the path already exists.
		/// </summary>
		public void CreateFile()
		{
			new FileStream(value, FileMode.CreateNew).Dispose();
		}

		#endregion

		#region Equality

		public bool Equals(LocalPath other)
		{
			return !ReferenceEquals(other, null) && comparer.Equals(value, other.value);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as LocalPath);
		}

		public override int GetHashCode()
		{
			return comparer.GetHashCode(value);
		}

		public static bool operator ==(LocalPath left, LocalPath right)
		{
			return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
		}

		public static bool operator !=(LocalPath left, LocalPath right)
		{
			return !(left == right);
		}

		#endregion
	}

	public static class FileAttributesExt
	{
		/// <summary>
		/// Whether all the given flags are set.
		/// </summary>
		public static bool Has(this FileAttributes attributes, FileAttributes flags)
		{
			return (attributes & flags) == flags;
		}
	}
}
