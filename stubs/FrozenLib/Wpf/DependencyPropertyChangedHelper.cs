// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.ComponentModel;
using System.Windows;

namespace FrozenLib.Wpf
{
	/// <summary>
	/// Reports changes of one dependency property of one object, for properties whose owner
	/// offers no changed event (Width, ActualWidth, ComboBox.Text ...).
	/// </summary>
	public class DependencyPropertyChangedHelper<T>
	{
		private readonly DependencyObject target;
		private readonly DependencyProperty property;
		private T value;

		public DependencyPropertyChangedHelper(DependencyObject target, DependencyProperty property)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			if (property == null)
				throw new ArgumentNullException("property");
			this.target = target;
			this.property = property;
			this.value = (T)target.GetValue(property);
			DependencyPropertyDescriptor.FromProperty(property, target.GetType()).AddValueChanged(target, target_ValueChanged);
		}

		/// <summary>
		/// Raised with the old and the new value.
		/// </summary>
		public event DependencyPropertyChangedEventHandler ValueChanged;
		/// <summary>
		/// The same change as a plain EventHandler.
		/// </summary>
		public event EventHandler ValueChangedAs;

		private void target_ValueChanged(object sender, EventArgs e)
		{
			T oldValue = this.value;
			this.value = (T)this.target.GetValue(this.property);
			if (this.ValueChanged != null)
				this.ValueChanged(this.target, new DependencyPropertyChangedEventArgs(this.property, oldValue, this.value));
			if (this.ValueChangedAs != null)
				this.ValueChangedAs(this.target, EventArgs.Empty);
		}
	}
}
