/*
 * Names the clipboard formats: two come from array type full names, and the scope is fixed.
 */
namespace O2Handler.Components.DataObjects
{
	public static class O2DataFromats
	{
		public static readonly string CmdInfoArray = typeof(CmdInfo[]).FullName;
		public static readonly string NodeIdArray = typeof(O2Lib.NodeIdXml[]).FullName;
		public static readonly string NodeIdScope = "O2Lib.NodeIdScope";
	}
}
