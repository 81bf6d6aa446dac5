/*
 * Declares what every content parser exposes for selection: id, priority, file-name pattern and
 * content types.
 */
using System;
using System.Text.RegularExpressions;

namespace O2Handler
{
	public interface IContentParser
	{
		Guid Id { get; }
		double Priority { get; }
		Regex FileNamePattern { get; }
		string[] ContentTypes { get; }
	}
}
