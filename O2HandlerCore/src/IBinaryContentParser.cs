/*
 * Declares a content parser that builds a content tree from raw bytes.
 */
namespace O2Handler
{
	public interface IBinaryContentParser : IContentParser
	{
		ContentDataNode ParseBinaryContent(byte[] buffer);
	}
}
