// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace FrozenLib.Framework.AppServer
{
	/// <summary>
	/// Marks the field that takes an argument given without an option name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CommandArgDefaultAttribute : Attribute
	{
	}

	public static class CommandLineParser
	{
		/// <summary>
		/// Fills the public fields of target: "-Name=value" sets field Name (the name in any case),
		/// "-Name" sets a bool field to true, and an argument without "-" sets the
		/// [CommandArgDefault] field. An unknown option or a value of the wrong form throws.
		/// </summary>
		public static void Parse(object target, string[] args)
		{
			if (target == null) throw new ArgumentNullException("target");
			if (args == null) throw new ArgumentNullException("args");
			var fields = target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
			foreach (var arg in args)
			{
				if (!arg.StartsWith("-"))
				{
					var field = fields.FirstOrDefault(f => f.IsDefined(typeof(CommandArgDefaultAttribute), false));
					if (field == null) throw new ArgumentException(string.Format("Unexpected argument: {0}", arg));
					field.SetValue(target, ToValue(field.FieldType, arg, arg));
					continue;
				}
				var separator = arg.IndexOf('=');
				var name = separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1);
				var option = fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
				if (option == null) throw new ArgumentException(string.Format("Unknown option: {0}", arg));
				if (separator >= 0)
					option.SetValue(target, ToValue(option.FieldType, arg.Substring(separator + 1), arg));
				else if (option.FieldType == typeof(bool))
					option.SetValue(target, true);
				else
					throw new ArgumentException(string.Format("The option needs a value: {0}", arg));
			}
		}

		private static object ToValue(Type type, string text, string arg)
		{
			try
			{
				if (type == typeof(string)) return text;
				if (type.IsEnum) return Enum.Parse(type, text, true);
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			}
			catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
			{
				throw new ArgumentException(string.Format("Bad value: {0}", arg), ex);
			}
		}
	}
}
