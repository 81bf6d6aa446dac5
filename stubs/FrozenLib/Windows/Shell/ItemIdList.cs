// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using FrozenLib.IO;

namespace FrozenLib.Windows.Shell
{
	/// <summary>
	/// A shell item id list (PIDL) as a list of items, each the bytes of one SHITEMID without its
	/// size field. An empty list is the desktop.
	/// </summary>
	public sealed class ItemIdList
	{
		readonly byte[][] items;

		public ItemIdList(IEnumerable<byte[]> items)
		{
			if (items == null) throw new ArgumentNullException("items");
			this.items = items.Select(i => (byte[])i.Clone()).ToArray();
		}

		public int Count
		{
			get { return items.Length; }
		}

		internal byte[][] Items
		{
			get { return items; }
		}

		/// <summary>
		/// The parent's items followed by the child's.
		/// </summary>
		public static ItemIdList operator /(ItemIdList parent, ItemIdList child)
		{
			return new ItemIdList(parent.items.Concat(child.items));
		}

		public IEnumerable<string> ToBase64Strings()
		{
			return items.Select(Convert.ToBase64String).ToArray();
		}

		/// <summary>
		/// The list in memory form: each item with its 2-byte size, then a zero terminator.
		/// </summary>
		public byte[] ToBytes()
		{
			var stream = new MemoryStream();
			foreach (var item in items)
			{
				var size = checked((ushort)(item.Length + 2));
				stream.WriteByte((byte)size);
				stream.WriteByte((byte)(size >> 8));
				stream.Write(item, 0, item.Length);
			}
			stream.WriteByte(0);
			stream.WriteByte(0);
			return stream.ToArray();
		}

		static ItemIdList FromBytes(byte[] data, int offset)
		{
			var list = new List<byte[]>();
			while (true)
			{
				int size = data[offset] | (data[offset + 1] << 8);
				if (size == 0) break;
				var item = new byte[size - 2];
				Array.Copy(data, offset + 2, item, 0, item.Length);
				list.Add(item);
				offset += size;
			}
			return new ItemIdList(list);
		}

		/// <summary>
		/// Reads a PIDL in memory; the memory stays the caller's.
		/// </summary>
		internal static ItemIdList FromPidl(IntPtr pidl)
		{
			var list = new List<byte[]>();
			var p = pidl;
			while (true)
			{
				int size = (ushort)Marshal.ReadInt16(p);
				if (size == 0) break;
				var item = new byte[size - 2];
				Marshal.Copy(p + 2, item, 0, item.Length);
				list.Add(item);
				p += size;
			}
			return new ItemIdList(list);
		}

		/// <summary>
		/// The absolute id list of a file or folder, through the shell's parser.
		/// </summary>
		public static ItemIdList FromFilePath(LocalPath filePath)
		{
			if (filePath == null) throw new ArgumentNullException("filePath");
			IntPtr pidl;
			uint attributes;
			Marshal.ThrowExceptionForHR(SHParseDisplayName(filePath, IntPtr.Zero, out pidl, 0, out attributes));
			try
			{
				return FromPidl(pidl);
			}
			finally
			{
				Marshal.FreeCoTaskMem(pidl);
			}
		}

		/// <summary>
		/// Reads the shell's CIDA clipboard format ("Shell IDList Array"): the shared parent folder
		/// and the items relative to it.
		/// </summary>
		public static ItemIdList[] FromCIDA(MemoryStream stream, out ItemIdList parent)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			var data = stream.ToArray();
			int count = BitConverter.ToInt32(data, 0);
			parent = FromBytes(data, BitConverter.ToInt32(data, 4));
			var result = new ItemIdList[count];
			for (int i = 0; i < count; i++)
			{
				result[i] = FromBytes(data, BitConverter.ToInt32(data, 4 * (i + 2)));
			}
			return result;
		}

		/// <summary>
		/// Writes absolute id lists as a CIDA whose parent is the desktop.
		/// </summary>
		public static byte[] ToCIDA(ItemIdList[] lists)
		{
			if (lists == null) throw new ArgumentNullException("lists");
			var parts = new[] { new ItemIdList(new byte[0][]) }.Concat(lists).Select(i => i.ToBytes()).ToArray();
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			writer.Write(lists.Length);
			int offset = 4 * (parts.Length + 1);
			foreach (var part in parts)
			{
				writer.Write(offset);
				offset += part.Length;
			}
			foreach (var part in parts)
			{
				writer.Write(part);
			}
			writer.Flush();
			return stream.ToArray();
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);
	}
}
