// Part of the stand-in for FrozenLib, the maker's library: written from its callers in this repository.
using System;
using System.Xml;
using System.Xml.Serialization;

namespace FrozenLib.IO.SerializableTypes
{
	/// <summary>
	/// A TimeSpan that XmlSerializer writes as its XML duration text ("PT2S"); converts to and
	/// from TimeSpan implicitly.
	/// </summary>
	public class TimeSpanXml
	{
		public TimeSpanXml()
		{
		}

		public TimeSpanXml(TimeSpan value)
		{
			Value = value;
		}

		[XmlIgnore]
		public TimeSpan Value { get; set; }

		[XmlText]
		public string Text
		{
			get { return XmlConvert.ToString(Value); }
			set { Value = XmlConvert.ToTimeSpan(value); }
		}

		public static implicit operator TimeSpanXml(TimeSpan value)
		{
			return new TimeSpanXml(value);
		}

		public static implicit operator TimeSpan(TimeSpanXml value)
		{
			if (value == null) throw new ArgumentNullException("value");
			return value.Value;
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
