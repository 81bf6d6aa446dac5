/*
 * Serves as the base for per-type combo box definitions. A subclass T passes a default value and
 * value/display pairs to the base constructor. One instance built through T's parameterless
 * constructor backs the static Apply and ToString. GetValueAsString and SetValueAsString let an
 * editable combo box hold strings outside the list by falling back to its Text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FrozenLib.IO;
using FrozenLib.Wpf;
using FrozenLib.Collections;

namespace O2Handler.Wpf.Common
{
	public class ComboBoxHelper<T, TValue>
		where T : ComboBoxHelper<T, TValue>, new()
	{
		public static readonly T Instance = new T();

		protected struct ItemDef
		{
			public readonly TValue value;
			public readonly string display;

			/// <summary>
			/// Without an explicit display string, the value is formatted with string.Format, so a
			/// null value displays as an empty string.
			/// </summary>
			public ItemDef(TValue value)
				: this(value, string.Format("{0}", value))
			{
			}

			public ItemDef(TValue value, string display)
			{
				this.value = value;
				this.display = display;
			}

			public TValue Value { get { return value; } }
			public string Display { get { return display; } }
		}

		private TValue defValue;
		private ItemDef[] items;

		protected ComboBoxHelper(TValue defValue, params ItemDef[] items)
		{
			this.defValue = defValue;
			this.items = items;
		}

		protected ComboBoxHelper(TValue defValue, IEnumerable<ItemDef> items)
			: this(defValue, items.ToArray())
		{
		}

		/** <summary>
		/// 引数で指定した control に定義内容を設定する。
		/// </summary> */
		public static void Apply(ComboBox control)
		{
			Instance.ApplyImpl(control);
		}

		/** <summary>
		/// 引数で指定した値表示用の文字列を取得する。
		/// </summary> */
		public static string ToString(TValue value)
		{
			return Instance.ToStringImpl(value);
		}

		/** <remarks>
		/// [2009-01-11]
		/// Text ではないので注意すること。Text は SelectedValue の設定に従う今回の願景とは反対の動作になる。
		/// </remarks> */
		public static string GetValueAsString(ComboBox control)
		{
			object selectedValue = control.SelectedValue;
			// When nothing is selected, the typed text is returned so that free input is kept.
			if (selectedValue == null) return control.Text;
			return selectedValue.ToString();
		}

		/** <remarks>
		/// [2009-01-11]
		/// Text ではないので注意すること。Text は SelectedValue の設定に従う今回の願景とは反対の動作になる。
		/// </remarks> */
		public static void SetValueAsString(ComboBox control, string value)
		{
			control.SelectedValue = value;
			// A string matching no item's Value leaves SelectedIndex at -1, so the string is
			// written into Text instead.
			if (control.SelectedIndex == -1) control.Text = value;
		}

		private void ApplyImpl(ComboBox control)
		{
			if (control == null) throw new ArgumentNullException("control");

			control.ItemsSource = items;
			control.DisplayMemberPath = "Display";
			control.SelectedValuePath = "Value";
			// The default is set after the paths are bound, so it is matched against each item's
			// Value.
			control.SelectedValue = defValue;
		}

		private string ToStringImpl(TValue value)
		{
			// This is a linear search with the default comparer. The first matching pair supplies
			// the display text, and an unlisted value gives an empty string.
			var comparer = EqualityComparer<TValue>.Default;
			foreach (var item in items)
			{
				if (comparer.Equals(item.Value, value))
				{
					return item.Display;
				}
			}

			return string.Empty;
		}
	}
}
