/*
 * Converts WPF system icon metrics from double to Int32Size by rounding; Math.Round uses
 * round-half-to-even by default, so 16.5 becomes 16 and 17.5 becomes 18.
 */
using FrozenLib.Windows.Win32;

namespace O2Handler.Wpf.Common
{
	public class WpfInteropUtility
	{
		public static Int32Size SmallIconSize
		{
			get { return new Int32Size( (int)System.Math.Round( System.Windows.SystemParameters.SmallIconWidth ), (int)System.Math.Round( System.Windows.SystemParameters.SmallIconHeight ) ); }
		}
		public static Int32Size LargeIconSize
		{
			get { return new Int32Size( (int)System.Math.Round( System.Windows.SystemParameters.IconWidth ), (int)System.Math.Round( System.Windows.SystemParameters.IconHeight ) ); }
		}
	}
}
