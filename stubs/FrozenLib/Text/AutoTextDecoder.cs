// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FrozenLib.Text
{
	/// <summary>
	/// Decodes bytes of unknown encoding: a byte order mark decides first; then ISO-2022-JP
	/// (7-bit with its escapes), ASCII and valid UTF-8 are recognised; otherwise Shift_JIS and
	/// EUC-JP are ranked by how well the bytes fit each.
	/// </summary>
	public class AutoTextDecoder
	{
		public static readonly AutoTextDecoder Default = new AutoTextDecoder();

		/// <summary>
		/// One candidate encoding with the text it gives; Errors tells how badly the bytes fit the
		/// encoding (0 is a perfect fit).
		/// </summary>
		public sealed class Decoder
		{
			readonly byte[] bytes;
			readonly int offset;
			string text;

			internal Decoder(Encoding encoding, byte[] bytes, int offset, int errors)
			{
				this.Encoding = encoding;
				this.bytes = bytes;
				this.offset = offset;
				this.Errors = errors;
			}

			public Encoding Encoding { get; private set; }

			public int Errors { get; private set; }

			/// <summary>
			/// The decoded text, without the byte order mark.
			/// </summary>
			public string Text
			{
				get
				{
					if (this.text == null) this.text = this.Encoding.GetString(this.bytes, this.offset, this.bytes.Length - this.offset);
					return this.text;
				}
			}
		}

		/// <summary>
		/// The candidates, the likeliest first.
		/// </summary>
		public sealed class Result
		{
			internal Result(Decoder[] decoders)
			{
				this.Decoders = decoders;
			}

			public Decoder[] Decoders { get; private set; }

			public Decoder FirstDecoder
			{
				get { return this.Decoders[0]; }
			}
		}

		/// <summary>
		/// Reads the stream to its end and decodes it.
		/// </summary>
		public Result Decode(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return this.Decode(memory.ToArray());
			}
		}

		public Result Decode(byte[] bytes)
		{
			if (bytes == null) throw new ArgumentNullException("bytes");

			var bom = FromBom(bytes);
			if (bom != null) return new Result(new[] { bom });

			var utf8 = new UTF8Encoding(false);
			if (bytes.All(b => b < 0x80))
			{
				if (HasIso2022Escape(bytes))
				{
					var jis = Get("iso-2022-jp");
					if (jis != null) return new Result(new[] { new Decoder(jis, bytes, 0, 0) });
				}
				return new Result(new[] { new Decoder(utf8, bytes, 0, 0) });
			}

			var candidates = new List<Decoder>();
			candidates.Add(new Decoder(utf8, bytes, 0, CountUtf8Errors(bytes)));
			var sjis = Get("shift_jis");
			if (sjis != null) candidates.Add(new Decoder(sjis, bytes, 0, CountShiftJisErrors(bytes)));
			var euc = Get("euc-jp");
			if (euc != null) candidates.Add(new Decoder(euc, bytes, 0, CountEucJpErrors(bytes)));

			// Valid UTF-8 wins outright; otherwise fewest errors first, ties in the order above.
			if (candidates[0].Errors == 0) return new Result(new[] { candidates[0] });
			return new Result(candidates.Select((d, i) => new { d, i })
				.OrderBy(x => x.d.Errors).ThenBy(x => x.i).Select(x => x.d).ToArray());
		}

		static Decoder FromBom(byte[] b)
		{
			if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xFE && b[2] == 0 && b[3] == 0)
				return new Decoder(new UTF32Encoding(false, false), b, 4, 0);
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
				return new Decoder(new UTF8Encoding(false), b, 3, 0);
			if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE)
				return new Decoder(new UnicodeEncoding(false, false), b, 2, 0);
			if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF)
				return new Decoder(new UnicodeEncoding(true, false), b, 2, 0);
			return null;
		}

		static Encoding Get(string name)
		{
			try
			{
				return Encoding.GetEncoding(name);
			}
			catch (ArgumentException)
			{
				return null;
			}
			catch (NotSupportedException)
			{
				return null;
			}
		}

		/// <summary>
		/// ESC $ @, ESC $ B, ESC $ ( D, ESC ( B, ESC ( J, ESC ( I.
		/// </summary>
		static bool HasIso2022Escape(byte[] b)
		{
			for (var i = 0; i + 2 < b.Length; i++)
			{
				if (b[i] != 0x1B) continue;
				if (b[i + 1] == '$' && (b[i + 2] == '@' || b[i + 2] == 'B' || b[i + 2] == '(')) return true;
				if (b[i + 1] == '(' && (b[i + 2] == 'B' || b[i + 2] == 'J' || b[i + 2] == 'I')) return true;
			}
			return false;
		}

		static int CountUtf8Errors(byte[] b)
		{
			var errors = 0;
			for (var i = 0; i < b.Length;)
			{
				int c = b[i];
				int n = c < 0x80 ? 0 : c >= 0xC2 && c <= 0xDF ? 1 : c >= 0xE0 && c <= 0xEF ? 2 : c >= 0xF0 && c <= 0xF4 ? 3 : -1;
				if (n < 0)
				{
					errors++;
					i++;
					continue;
				}
				var ok = i + n < b.Length;
				for (var k = 1; ok && k <= n; k++) ok = (b[i + k] & 0xC0) == 0x80;
				if (ok)
				{
					i += n + 1;
				}
				else
				{
					errors++;
					i++;
				}
			}
			return errors;
		}

		/// <summary>
		/// Bad sequences count as errors; half-width katakana count a little too, since they are
		/// rare in real text but are how EUC-JP bytes look when read as Shift_JIS.
		/// </summary>
		static int CountShiftJisErrors(byte[] b)
		{
			int errors = 0, halfKana = 0;
			for (var i = 0; i < b.Length; i++)
			{
				int c = b[i];
				if (c < 0x80) continue;
				if (c >= 0xA1 && c <= 0xDF)
				{
					halfKana++;
					continue;
				}
				if (((c >= 0x81 && c <= 0x9F) || (c >= 0xE0 && c <= 0xFC)) && i + 1 < b.Length)
				{
					int t = b[i + 1];
					if (t >= 0x40 && t <= 0xFC && t != 0x7F)
					{
						i++;
						continue;
					}
				}
				errors++;
			}
			return errors * 2 + halfKana / 2;
		}

		static int CountEucJpErrors(byte[] b)
		{
			int errors = 0, halfKana = 0;
			for (var i = 0; i < b.Length; i++)
			{
				int c = b[i];
				if (c < 0x80) continue;
				if (c == 0x8E && i + 1 < b.Length && b[i + 1] >= 0xA1 && b[i + 1] <= 0xDF)
				{
					halfKana++;
					i++;
					continue;
				}
				if (c == 0x8F && i + 2 < b.Length && IsEucByte(b[i + 1]) && IsEucByte(b[i + 2]))
				{
					i += 2;
					continue;
				}
				if (IsEucByte(c) && i + 1 < b.Length && IsEucByte(b[i + 1]))
				{
					i++;
					continue;
				}
				errors++;
			}
			return errors * 2 + halfKana / 2;
		}

		static bool IsEucByte(int c)
		{
			return c >= 0xA1 && c <= 0xFE;
		}
	}
}
