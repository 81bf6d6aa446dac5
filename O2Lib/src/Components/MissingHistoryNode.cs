/*
 * Represents a history entry whose item no longer exists, as a node under the MissingHistory
 * namespace with an id derived from the item's LastID and the item's FullName passed to the base.
 * Delete removes the keyword and item pair from the given history, while Open always refuses
 * because there is nothing left to open.
 */
namespace O2Lib.Components
{
	using System;

	using FrozenLib;

	/// <summary>
	/// 既に消えている履歴に登場するノード。
	/// </summary>
	public sealed class MissingHistoryNode : NamedNodeBase
	{
		public const string Namespace = "MissingHistory";
		public static readonly NodeId NamespaceId =
			NodeId.Root.CreateSubId(Namespace);

		private readonly string keyword;
		private readonly KeyHistory history;
		private readonly FinderResultXml item;

		public MissingHistoryNode(KeyHistory history, string keyword,
			FinderResultXml item)
			: base(NamespaceId, NamespaceId.CreateSubId(string.Empty, item.LastID),
			item.FullName)
		{
			if (history == null) {
				throw new ArgumentNullException("history");
			}
			if (item == null) {
				throw new ArgumentNullException("item");
			}
			if (keyword == null) {
				throw new ArgumentNullException("keyword");
			}

			this.history = history;
			this.keyword = keyword;
			this.item = item;
		}

		[NodeProperty]
		public NodeId LinkTarget
		{
			get { return item.LastID; }
		}

		[NodeProperty]
		private bool IsTemporary
		{
			get { return true; }
		}

		[NodeProperty]
		private bool IsDust
		{
			get { return true; }
		}

		[NodeMethod(NodeMethodModes.SyncMethod)]
		private void Delete()
		{
			// Remove returning false means the pair is already gone from the history, and this is
			// reported as an error rather than ignored.
			if (!history.Remove(this.keyword, this.item)) {
				throw new InvalidOperationException("履歴は存在しません");
			}
		}

		[NodeMethod(NodeMethodModes.AsyncMethod)]
		private void Open()
		{
			throw new InvalidOperationException("この項目は履歴に残っていますが、既に削除されています。");
		}
	}
}
