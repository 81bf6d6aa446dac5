/*
 * Parses a template into literal text and numbered placeholders, then fills the placeholders from
 * lookup delegates. Bind consumes the first positional argument: placeholders with index 1 or '*'
 * are expanded through the given lookups into literal text, higher indexes drop by one, and a new
 * instance is returned, so binds can be chained. Expand then produces the final text; it feeds
 * only '$' placeholders and fails on any required positional placeholder still left. ToString
 * writes the parts back in template syntax, and Escape and Unescape convert plain text to and from
 * the literal form, in which '{' is written '{{'. The grammar is built once, in the parser's
 * static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FrozenLib.Algorithm.LexicalParser;

namespace O2Lib {
	public class BindableString {
		/// <summary>
		/// Looks up a named variable's value; a null result makes SubArgPart.Expand throw
		/// BindableStringException.
		/// </summary>
		public delegate string NameToValue(string name);

		/// <summary>
		/// Codes for the '*' (each) and '$' (global) placeholders; positional indexes are positive,
		/// so these negative codes cannot clash with them.
		/// </summary>
		const int index_each = -1;
		const int index_global = -2;

		const string string_each = "*";
		const string string_global = "$";

		/// <summary>
		/// Template pieces in order; literal pieces keep their text in escaped form, with each '{'
		/// stored as '{{'.
		/// </summary>
		readonly IPart[] parts;

		public BindableString(string input) {
			this.parts = Parser.Parse(input);
		}

		#region Creation
		/// <summary>
		/// Wraps plain text as a template with no placeholders, so Expand and ExpandedString return
		/// the text unchanged and ToString returns its escaped form.
		/// </summary>
		public static BindableString FromString(string text) {
			if (text == null) throw new ArgumentNullException("text");

			return new BindableString(new IPart[] { StringPart.FromString(text) });
		}
		/// <summary>
		/// Doubles every '{', e.g. "a{b" becomes "a{{b", so the parser reads the result as literal
		/// text.
		/// </summary>
		public static string Escape(string text) {
			if (text == null) throw new ArgumentNullException("text");

			return StringPart.FromString(text).GetString();
		}
		/// <summary>
		/// Undoes Escape by turning each '{{' back into '{'; the input is not parsed, so
		/// placeholder syntax stays as plain text.
		/// </summary>
		public static string Unescape(string value) {
			if (value == null) throw new ArgumentNullException("value");

			return StringPart.FromBindableString(value).Expand();
		}
		#endregion

		#region Operation
		static string IndexToString(int index) {
			switch (index) {
			case index_each:
				return string_each;
			case index_global:
				return string_global;
			default:
				return index.ToString();
			}
		}

		BindableString(IPart[] parts) {
			this.parts = parts;
		}

		/// <summary>
		/// Returns a new template with the first positional argument filled in and the rest shifted
		/// down; e.g. "{1}-{2}", bound with one lookup that gives "a" for the empty name, becomes
		/// "a-{1}". A '*' placeholder emits its value and stays for later binds, and a '$'
		/// placeholder is left untouched.
		/// </summary>
		public BindableString Bind(params NameToValue[] toValue) {
			if (toValue == null) throw new ArgumentNullException("toValue");

			List<IPart> newParts = new List<IPart>();
			foreach (var part in parts) {
				newParts.AddRange(part.Bind(toValue));
			}
			return new BindableString(newParts.ToArray());
		}
		/// <summary>
		/// Here toValue feeds only '$' placeholders; any positional placeholder still left gives an
		/// empty string if it is optional or '*', and otherwise throws, so positional arguments
		/// must first be supplied through Bind.
		/// </summary>
		public string Expand(params NameToValue[] toValue) {
			if (toValue == null) throw new ArgumentNullException("toValue");

			StringBuilder builder = new StringBuilder();
			foreach (var part in parts) {
				builder.Append(part.Expand(toValue));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Writes each part back in template syntax, with literal text in its escaped form.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			foreach (var part in parts) {
				builder.Append(part.GetString());
			}
			return builder.ToString();
		}
		#endregion

		/// <summary>
		/// Null as soon as any placeholder remains; otherwise the unescaped literal text.
		/// </summary>
		public string ExpandedString {
			get {
				StringBuilder builder = new StringBuilder();
				foreach (var part in parts) {
					if (!(part is StringPart)) return null;
					builder.Append(((StringPart)part).Expand());
				}
				return builder.ToString();
			}
		}
		/// <summary>
		/// True when any part is a placeholder, including '$' placeholders, which Bind never
		/// removes.
		/// </summary>
		public bool HasVariables {
			get {
				foreach (var part in parts) {
					if (!(part is StringPart)) return true;
				}
				return false;
			}
		}
		/// <summary>
		/// True if the next Bind will consume its arguments, i.e. some placeholder has index 1 or
		/// is '*'.
		/// </summary>
		public bool IsNextArgumentUsed {
			get {
				foreach (var part in parts) {
					if (part.IsNextArgumentUsed) return true;
				}
				return false;
			}
		}
		/// <summary>
		/// True when some non-'$' placeholder has neither the '?' nor the '*' suffix.
		/// </summary>
		public bool MustBind {
			get {
				foreach (var part in parts) {
					if (part.MustBind) return true;
				}
				return false;
			}
		}

		#region class Parser
		/// <summary>
		/// Accepts runs of literal text without '{', or '{{'; and placeholders of the forms {index
		/// suffix}, {index suffix:name} or {index suffix&lt;body&gt;}, where index is 1 to 9999,
		/// '*' or '$', and suffix is '?', '+', '*' or nothing.
		/// </summary>
		class Parser : LexicalParser.LLModule_char {
			static readonly Grammar<IPart[]> root;

			public static IPart[] Parse(string input) {
				return root.FullMatch(input);
			}

			static Parser() {
				// Each '{{' match yields "{", which FromString doubles again, so the stored text
				// keeps its escaped form.
				var general = (FromRegexEx("[^{]+") | FromStringEx("{{", "{")).Select<IPart>(i => StringPart.FromString(i));

				// A digit 1-9 followed by up to three more digits, so positional indexes run from
				// 1 to 9999 and cannot have a leading zero.
				var name = FromRegex("[1-9][0-9]{0,3}").Select(m => int.Parse(m.Value));
				var index = name | FromValue('*').Value(index_each) | FromValue('$').Value(index_global);

				var appear = ArgAppearOf("?") | ArgAppearOf("+") | ArgAppearOf("*") | ArgAppearOf("");

				// Inside '<...>', literal text also stops at '>', so the body cannot hold a
				// literal '>'; a {name} in the body becomes a variable lookup.
				var subPart1 = (FromRegexEx("[^{>]+") | FromStringEx("{{", "{")).Select<ISubPart>(i => StringPart.FromString(i));
				var subArgPart = "{" + FromRegexEx("[^}]*").Select(CreateSubArgPart) + "}";
				var subPart = subPart1 | subArgPart;

				var subPartArray = subPart.Repeat(0, int.MaxValue).Select(i => i.ToArray());

				var generalName = Sequence(index, appear, CreateArgPart);
				var argName = Sequence(index, appear + ":", FromRegex("[^}]*"), CreateArgPart);
				var argPart = Sequence(index, appear, "<" + subPartArray + ">", CreateArgPart);

				var arg = "{" + (argName | argPart | generalName) + "}";

				var part = general | arg;

				var array = part.Repeat(0, int.MaxValue).Select(i => i.ToArray());
				root = array.ToGrammar();
			}

			static Symbol<string> FromRegexEx(string pattern) {
				return FromRegex(pattern).Select(m => m.Value);
			}
			static Symbol<T> FromStringEx<T>(string str, T result) {
				return FromValues(str).Value(result);
			}
			static Symbol<ArgAppear> ArgAppearOf(string value) {
				return FromStringEx(value, new ArgAppear(value));
			}

			static ISubPart CreateSubArgPart(string name) {
				return new SubArgPart(name);
			}
			static IPart CreateArgPart(int index, ArgAppear appar) {
				return new ArgPart(index, appar);
			}
			static IPart CreateArgPart(int index, ArgAppear appar, Match m) {
				return new ArgPart(index, appar, m.Value);
			}
			static IPart CreateArgPart(int index, ArgAppear appar, ISubPart[] parts) {
				return new ArgPart(index, appar, parts);
			}
		}
		#endregion

		#region class ArgAppear
		/// <summary>
		/// Placeholder suffix read as a rule on the number of lookups: '' exactly one, '?' zero or
		/// one, '+' one or more, '*' any number.
		/// </summary>
		struct ArgAppear {
			public readonly bool AllowZero;
			public readonly bool AllowMoreOne;

			public ArgAppear(string value) {
				switch (value) {
				case "*":
					AllowMoreOne = AllowZero = true;
					return;
				case "+":
					AllowMoreOne = true;
					AllowZero = false;
					return;
				case "?":
					AllowMoreOne = false;
					AllowZero = true;
					return;
				case "":
					AllowMoreOne = AllowZero = false;
					return;
				}
				// Any other suffix text is rejected.
				throw new ArgumentException("value");
			}

			public override string ToString() {
				if (AllowZero) {
					if (AllowMoreOne) {
						return "*";
					} else {
						return "?";
					}
				} else {
					if (AllowMoreOne) {
						return "+";
					} else {
						return "";
					}
				}
			}
		}
		#endregion

		#region class StringPart
		/// <summary>
		/// Literal text, also usable inside '&lt;...&gt;' bodies, where it ignores the lookup.
		/// </summary>
		class StringPart : IPart, ISubPart {
			readonly string value;

			private StringPart(string value) {
				this.value = value;
			}

			public static StringPart FromString(string value) {
				return new StringPart(value.Replace("{", "{{"));
			}
			public static StringPart FromBindableString(string value) {
				return new StringPart(value);
			}

			#region IPart メンバ

			/// <summary>
			/// Literal text passes through Bind unchanged.
			/// </summary>
			IEnumerable<IPart> IPart.Bind(NameToValue[] toValue) {
				yield return this;
			}

			string IPart.Expand(NameToValue[] toValue) {
				return Expand();
			}

			#endregion

			#region ISubPart メンバ

			string ISubPart.Expand(NameToValue toValue) {
				return Expand();
			}

			#endregion

			public string Expand() {
				return value.Replace("{{", "{");
			}

			public string GetString() {
				return value;
			}

			public bool IsNextArgumentUsed {
				get {
					return false;
				}
			}

			public bool MustBind {
				get {
					return false;
				}
			}
		}
		#endregion

		#region class ArgPart
		interface IPart {
			IEnumerable<IPart> Bind(NameToValue[] toValue);
			string Expand(NameToValue[] toValue);
			string GetString();

			bool IsNextArgumentUsed { get; }
			bool MustBind { get; }
		}
		/// <summary>
		/// Placeholder. name is empty for {n}, holds the text after ':' for {n:x}, and is null for
		/// the '&lt;...&gt;' form; Bind and GetString test for null to decide which form to
		/// rebuild.
		/// </summary>
		class ArgPart : IPart {
			readonly int index;
			readonly ArgAppear appear;
			readonly string name;

			readonly ISubPart[] parts;

			public ArgPart(int index, ArgAppear appear) : this(index, appear, string.Empty) { }
			/// <summary>
			/// Builds the body from the name; this.name is set only after the chained constructor
			/// has returned.
			/// </summary>
			public ArgPart(int index, ArgAppear appear, string name) : this(index, appear, NameToParts(appear, name)) {
				this.name = name;
			}
			public ArgPart(int index, ArgAppear appear, ISubPart[] parts) {
				if (IsValidIndex(index) == false) {
					throw new ArgumentOutOfRangeException("index");
				}
				if (parts == null) throw new ArgumentNullException("parts");

				this.index = index;
				this.appear = appear;
				this.parts = parts;
			}

			static bool IsValidIndex(int index) {
				return index > 0 || index == index_each || index == index_global;
			}
			/// <summary>
			/// Repeatable suffixes give each value a leading space: {1+:x}, with lookups giving "a"
			/// and "b" for x, expands to " a b".
			/// </summary>
			static ISubPart[] NameToParts(ArgAppear appear, string name) {
				if (name == null) throw new ArgumentNullException("name");

				if (appear.AllowMoreOne) {
					return new ISubPart[] { StringPart.FromString(" "), new SubArgPart(name) };
				} else {
					return new ISubPart[] { new SubArgPart(name) };
				}
			}

			#region IPart メンバ

			public IEnumerable<IPart> Bind(NameToValue[] toValue) {
				// Shifting keeps the placeholder's form; index 1, '*' and '$' are handled below.
				if (index > 1) {
					if (name == null) {
						yield return new ArgPart(index - 1, appear, parts);
					} else {
						yield return new ArgPart(index - 1, appear, name);
					}
				} else {
					if (index == 1 || index == index_each) {
						// Index 1 and '*' are expanded with all the lookups and turned into
						// escaped literal text, so a '{' in a value stays literal.
						yield return StringPart.FromString(ExpandImpl(toValue));
					}
					if (index == index_each || index == index_global) {
						// A '*' placeholder stays for later binds and a '$' placeholder waits for
						// Expand; an index 1 placeholder is dropped.
						yield return this;
					}
				}
			}

			public string Expand(NameToValue[] toValue) {
				if (index == index_global) {
					return ExpandImpl(toValue);
				} else {
					if (appear.AllowZero || index == index_each) {
						return string.Empty;
					} else {
						throw new BindableStringException("必須の引数が指定されていません。");
					}
				}
			}
			/// <summary>
			/// Checks the suffix's count rule against the number of lookups, then expands the whole
			/// body once per lookup, in order.
			/// </summary>
			string ExpandImpl(NameToValue[] toValue) {
				if (appear.AllowMoreOne == false && toValue.Length > 1) {
					throw new BindableStringException("2つ以上の引数を展開することはできません。");
				}
				if (appear.AllowZero == false && toValue.Length == 0) {
					throw new BindableStringException("1つ以上の引数が必要です。");
				}

				StringBuilder builder = new StringBuilder();
				foreach (var toValue2 in toValue) {
					foreach (var part in parts) {
						builder.Append(part.Expand(toValue2));
					}
				}
				return builder.ToString();
			}
			/// <summary>
			/// E.g. index 2, suffix '?' and name "x" give "{2?:x}", and an empty name gives "{2?}".
			/// </summary>
			public string GetString() {
				StringBuilder builder = new StringBuilder();
				builder.Append('{');
				builder.Append(IndexToString(index));
				builder.Append(appear.ToString());
				if (name == null) {
					builder.Append('<');
					foreach (var i in parts) {
						builder.Append(i.GetString());
					}
					builder.Append('>');
				} else {
					if (name != string.Empty) {
						builder.Append(':');
						builder.Append(name);
					}
				}
				builder.Append('}');
				return builder.ToString();
			}

			public bool IsNextArgumentUsed {
				get {
					return index == index_each || index == 1;
				}
			}
			public bool MustBind {
				get {
					return index != index_global && (appear.AllowZero == false);
				}
			}
			#endregion
		}
		#endregion
		#region class SubArgPart
		interface ISubPart {
			string Expand(NameToValue toValue);
			string GetString();
		}

		/// <summary>
		/// Variable inside a body: one call to the lookup with the stored name, which may be empty.
		/// </summary>
		class SubArgPart : ISubPart {
			readonly string name;

			public SubArgPart(string name) {
				this.name = name;
			}

			#region ISubPart メンバ
			public string Expand(NameToValue toValue) {
				var value = toValue(name);
				if (value == null) {
					throw new BindableStringException(string.Format("変数 {0} は存在しません。", name));
				}
				return value;
			}
			public string GetString() {
				return "{" + name + "}";
			}

			#endregion
		}
		#endregion
	}
}
