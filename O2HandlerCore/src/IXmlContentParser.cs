/*
 * Declares a content parser that builds a content tree from a loaded XML document.
 */
using System.Xml;

namespace O2Handler
{
	public interface IXmlContentParser : IContentParser
	{
		ContentDataNode ParseXmlContent(XmlDocument xml);
	}
}
