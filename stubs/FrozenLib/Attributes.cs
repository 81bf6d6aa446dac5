// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;

namespace FrozenLib
{
	/// <summary>
	/// Marks a property whose changes are announced by an event named after it plus "Changed".
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public sealed class NotifyPropertyAttribute : Attribute
	{
	}
}
