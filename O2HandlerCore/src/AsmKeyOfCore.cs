/*
 * Declares an empty public class with no members in the O2Handler namespace.
 */
namespace O2Handler
{
	public class AsmKeyOfCore { }
}
