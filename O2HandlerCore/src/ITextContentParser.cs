/*
 * Declares a content parser that builds a content tree from decoded text.
 */
namespace O2Handler
{
	public interface ITextContentParser : IContentParser
	{
		ContentDataNode ParseTextContent(string text);
	}
}
