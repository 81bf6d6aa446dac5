/*
 * Defines a validated command-info property, and a picking property that allows null and by
 * default wraps the node's command info.
 */
using O2Lib;

namespace O2Handler
{

	public class NodeProperties_O2HandlerCore : NodeProperties
	{
		public static readonly IDef<CmdInfoPicking> CommandInfoPicking = new Def<CmdInfoPicking>()
			.SetTryGetDefault(CommandInfoPicking_GetDefault)
			.AddVerify(i => i == null || i.IsValid());

		private static bool CommandInfoPicking_GetDefault(INode node, out CmdInfoPicking value)
		{
			value = null;

			// CommandInfo is read only when this runs, so its initializer may come after this one.
			var cmd = CommandInfo.GetValue(node);
			if (cmd != null) { value = new CmdInfoPicking(cmd); return true; }

			return false;
		}

		public static readonly IDef<CmdInfo> CommandInfo = new Def<CmdInfo>()
			.AddVerify(i => i.IsValid());
	}
}
