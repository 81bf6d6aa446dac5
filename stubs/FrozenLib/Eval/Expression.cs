// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using FrozenLib.Framework.ExtensionModule;

namespace FrozenLib.Eval
{
	/// <summary>
	/// Gives the value of a symbol of an expression, or null when there is none.
	/// </summary>
	public delegate object NameToValue(string name);

	/// <summary>
	/// A parsed expression: a "quoted" string (a doubled quote stands for one), a function call
	/// name(argument, ...), or any other text, which is a symbol (e.g. Env/%TEMP% or a/b@Name;
	/// inside %...% parentheses and commas belong to the symbol).
	/// </summary>
	public abstract class Expression
	{
		Expression()
		{
		}

		internal abstract object Apply(NameToValue symbolToValue);

		public static Expression Parse(string text)
		{
			if (text == null) throw new ArgumentNullException("text");
			var position = 0;
			var expression = ParseExpression(text, ref position);
			if (position != text.Length)
				throw new FormatException(string.Format("Unexpected '{0}' at {1} in expression: {2}", text[position], position, text));
			return expression;
		}

		static Expression ParseExpression(string text, ref int position)
		{
			SkipSpaces(text, ref position);
			Expression result;
			if (position < text.Length && text[position] == '"')
			{
				var builder = new StringBuilder();
				position++;
				while (true)
				{
					if (position >= text.Length) throw new FormatException("Unterminated string in expression: " + text);
					if (text[position] == '"')
					{
						position++;
						if (position >= text.Length || text[position] != '"') break;
					}
					builder.Append(text[position++]);
				}
				result = new Literal(builder.ToString());
			}
			else
			{
				var start = position;
				var inPercent = false;
				while (position < text.Length && (inPercent || "(),\"".IndexOf(text[position]) < 0))
				{
					if (text[position] == '%') inPercent = !inPercent;
					position++;
				}
				var name = text.Substring(start, position - start).Trim();
				if (name.Length == 0) throw new FormatException(string.Format("A name is missing at {0} in expression: {1}", start, text));
				if (position < text.Length && text[position] == '(')
				{
					position++;
					var arguments = new List<Expression>();
					SkipSpaces(text, ref position);
					if (position < text.Length && text[position] == ')')
					{
						position++;
					}
					else
					{
						while (true)
						{
							arguments.Add(ParseExpression(text, ref position));
							if (position >= text.Length) throw new FormatException("')' is missing in expression: " + text);
							var c = text[position++];
							if (c == ')') break;
							if (c != ',') throw new FormatException(string.Format("Unexpected '{0}' at {1} in expression: {2}", c, position - 1, text));
						}
					}
					result = new Call(name, arguments.ToArray());
				}
				else
				{
					result = new Symbol(name);
				}
			}
			SkipSpaces(text, ref position);
			return result;
		}

		static void SkipSpaces(string text, ref int position)
		{
			while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
		}

		sealed class Literal : Expression
		{
			readonly string value;

			public Literal(string value)
			{
				this.value = value;
			}

			internal override object Apply(NameToValue symbolToValue)
			{
				return this.value;
			}
		}

		sealed class Symbol : Expression
		{
			readonly string name;

			public Symbol(string name)
			{
				this.name = name;
			}

			internal override object Apply(NameToValue symbolToValue)
			{
				return symbolToValue(this.name);
			}
		}

		sealed class Call : Expression
		{
			readonly string name;
			readonly Expression[] arguments;

			public Call(string name, Expression[] arguments)
			{
				this.name = name;
				this.arguments = arguments;
			}

			internal override object Apply(NameToValue symbolToValue)
			{
				var values = this.arguments.Select(i => i.Apply(symbolToValue)).ToArray();
				foreach (var module in Instance.GetFunctionModules())
				{
					object result;
					if (module.TryInvoke(this.name, values, out result)) return result;
				}
				throw new MissingMethodException(string.Format("No function {0} takes {1} argument(s).", this.name, values.Length));
			}
		}
	}

	/// <summary>
	/// Evaluates expressions with the function modules ([FunctionModule]) of the extension module
	/// assemblies.
	/// </summary>
	public static class Instance
	{
		static readonly object sync = new object();
		static Assembly[] loadedFrom;
		static FunctionModuleHelper[] modules = new FunctionModuleHelper[0];

		/// <summary>
		/// The value of the expression; symbols are read through symbolToValue.
		/// </summary>
		public static object Apply(Expression expression, NameToValue symbolToValue)
		{
			if (expression == null) throw new ArgumentNullException("expression");
			if (symbolToValue == null) throw new ArgumentNullException("symbolToValue");
			return expression.Apply(symbolToValue);
		}

		/// <summary>
		/// Loaded again whenever ExtensionModuleAssemblies.Set has given other assemblies.
		/// </summary>
		internal static FunctionModuleHelper[] GetFunctionModules()
		{
			lock (sync)
			{
				var assemblies = ExtensionModuleAssemblies.Current;
				if (assemblies != loadedFrom)
				{
					var manager = new ModuleManager<FunctionModuleHelper, FunctionModuleHelper>(typeof(FunctionModuleAttribute), i => i);
					ExtensionModuleAssemblies.LoadDefaultModules(manager);
					modules = manager.Modules.Select(i => i.Info).ToArray();
					loadedFrom = assemblies;
				}
				return modules;
			}
		}
	}
}
