/*
 * Marks a property or method whose value NodePropertyHelper<T> exposes as a named node property.
 */
using System;

namespace O2Lib
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public sealed class NodePropertyAttribute : Attribute
	{
		string name;
		bool isSubNode;
		bool allowNull;

		//============================================================

		/// <summary>
		/// 既定のプロパティ名を使用します。
		/// </summary>
		public NodePropertyAttribute()
		{
			// A null name makes the helper derive the name from the member and require that name
			// to be registered in NodeProperties.
			this.name = null;
		}

		public NodePropertyAttribute(string name)
		{
			this.name = name;
		}

		//============================================================

		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// Members with IsSubNode set are also returned as child nodes by GetPropertyNodes.
		/// </summary>
		public bool IsSubNode
		{
			get { return this.isSubNode; }
			set { this.isSubNode = value; }
		}

		/// <summary>
		/// When false, a null value counts as the property being absent.
		/// </summary>
		public bool AllowNull
		{
			get { return this.allowNull; }
			set { this.allowNull = value; }
		}
	}
}
