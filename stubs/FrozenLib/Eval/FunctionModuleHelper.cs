// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace FrozenLib.Eval
{
	/// <summary>
	/// Marks a class as a function module: it derives from <see cref="FunctionModuleHelper"/> and is
	/// found in the extension module assemblies.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class FunctionModuleAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a public instance method of a function module as a function callable from an
	/// expression, under the module's prefix and the method name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class FunctionAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks an instance method of a function module that turns any value (its one parameter)
	/// into its return type, for function parameters of that type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ConverterAttribute : Attribute
	{
	}

	/// <summary>
	/// Base of a function module: collects its [Function] methods and [Converter] methods.
	/// </summary>
	public abstract class FunctionModuleHelper
	{
		const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		MethodInfo[] functions;
		MethodInfo[] converters;

		/// <summary>
		/// Identity of the module.
		/// </summary>
		public abstract Guid Id { get; }

		/// <summary>
		/// Put before each method name to give the function name.
		/// </summary>
		protected virtual string Prefix
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Calls the function of this module with that name whose parameters take the arguments;
		/// false when there is none.
		/// </summary>
		internal bool TryInvoke(string name, object[] arguments, out object result)
		{
			if (this.functions == null)
			{
				this.functions = this.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
					.Where(m => m.IsDefined(typeof(FunctionAttribute), true)).ToArray();
				this.converters = this.GetType().GetMethods(InstanceMembers)
					.Where(m => m.IsDefined(typeof(ConverterAttribute), true) && m.GetParameters().Length == 1).ToArray();
			}

			foreach (var method in this.functions)
			{
				if (this.Prefix + method.Name != name) continue;
				var parameters = method.GetParameters();
				if (parameters.Length != arguments.Length) continue;

				var converted = new object[arguments.Length];
				var ok = true;
				for (var i = 0; i < arguments.Length && ok; i++)
				{
					ok = this.TryConvert(arguments[i], parameters[i].ParameterType, out converted[i]);
				}
				if (!ok) continue;

				try
				{
					result = method.Invoke(this, converted);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
				return true;
			}
			result = null;
			return false;
		}

		bool TryConvert(object value, Type type, out object result)
		{
			result = value;
			if (value == null) return !type.IsValueType;
			if (type.IsInstanceOfType(value)) return true;
			if (type == typeof(string))
			{
				result = value.ToString();
				return true;
			}
			foreach (var converter in this.converters)
			{
				if (!type.IsAssignableFrom(converter.ReturnType)) continue;
				try
				{
					result = converter.Invoke(this, new[] { value });
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
				return true;
			}
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
			{
				try
				{
					result = Convert.ChangeType(value, type);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (InvalidCastException)
				{
				}
			}
			return false;
		}
	}
}
