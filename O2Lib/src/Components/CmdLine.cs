/*
 * Runs searches through a FinderClient over a current target node and keyword, and exposes the
 * results through a ListUI that tracks selection and focus. Navigation goes through MoveTo, which
 * records the previous location in back and forward deques, resolves the new target and then sets
 * the keyword. Changes in activity, config, selection, focus and the result list all lead to
 * UpdateClientQueryCount, which decides how many results the client should fetch and then
 * refreshes Limited. The canAssociateKeyword flag is armed after a search re-runs and is cleared
 * by multi-selection, select-all, explicit focusing or inactivity. QueryAssociateKeyword consumes
 * the flag when history is recorded.
 */
using System;
using System.Linq;
using FrozenLib;
using FrozenLib.Model.UIModel;
using FrozenLib.Collections;

namespace O2Lib.Components
{
	public class CmdLine : IDisposable
	{
		/// <summary>
		/// Wires the client and list events before anything else touches them, so every later state
		/// change flows through the handlers below.
		/// </summary>
		public CmdLine( NodeResolver resolver )
		{
			if( resolver == null ) throw new ArgumentNullException( "resolver" );
			this.resolver = resolver;
			this.client = new FinderClient( resolver.BG.Owner );
			this.client.ReFinded += this.client_ReFinded;
			this.client.RunningChanged += this.client_RunningChanged;
			this.client.UpdatingChanged += this.client_UpdatingChanged;
			// Starts at zero to match the initial Inactive activity and Zero config, so nothing is
			// fetched until UpdateClientQueryCount raises the count.
			this.client.QueryCount = 0;
			this.client.Results.ItemsInserted += this.Results_ItemsInserted;
			this.client.Results.ItemsRemoved += this.Results_ItemsRemoved;
			this.listUI.Values = this.client.Results;
			// The list treats its items as complete only while the client is not running;
			// client_RunningChanged keeps this in sync afterwards.
			this.listUI.ItemsCompleted = !this.client.Running;
			this.listUI.SelectedItemsCompletedChanged += this.listUI_SelectedItemsCompletedChanged;
			this.listUI.IsSelectAllChanged += this.listUI_IsSelectAllChanged;
			this.listUI.SelectedItemsChanged += this.listUI_SelectedItemsChanged;
			this.listUI.FocusAtInvoked += this.listUI_FocusAtInvoked;
			this.listUI.FocusedItemChanged += this.listUI_FocusedItemChanged;
		}

		public void Dispose()
		{
			this.client.Dispose();
			if( this.Disposed != null ) this.Disposed( this, EventArgs.Empty );
		}
		public event EventHandler Disposed;

		[NotifyProperty]
		public IFinder Finder
		{
			get
			{
				return this.client.Finder;
			}
			set
			{
				// Skips the assignment and the FinderChanged event when the same finder is set
				// again.
				if( this.Finder == value ) return;
				this.client.Finder = value;
				if( this.FinderChanged != null ) this.FinderChanged( this, EventArgs.Empty );
			}
		}
		public event EventHandler FinderChanged;

		[NotifyProperty]
		public INode Target
		{
			get
			{
				return this.client.Target;
			}
		}
		public event EventHandler TargetChanged;
		public void MoveTo( INode target )
		{
			this.MoveTo( target, string.Empty );
		}
		public void MoveTo( INode target, string keyword )
		{
			this.MoveTo( target, keyword, MoveModes.Normal );
		}
		/// <summary>
		/// Pops the newest back record; MoveTo in Back mode pushes the location being left onto
		/// forwards, so MoveForward can return to it.
		/// </summary>
		public void MoveBack()
		{
			if( this.backs.Count == 0 ) return;
			var record = this.backs.PopLast();
			this.MoveTo( record.Target, record.Keyword, MoveModes.Back );
		}
		public void MoveForward()
		{
			if( this.forwards.Count == 0 ) return;
			var record = this.forwards.PopLast();
			this.MoveTo( record.Target, record.Keyword, MoveModes.Forward );
		}

		/// <summary>
		/// History example: at A, a Normal move to B pushes A onto backs and clears forwards.
		/// MoveBack pops A and pushes B onto forwards. MoveForward pops B and pushes A back onto
		/// backs.
		/// </summary>
		private void MoveTo( INode target, string keyword, MoveModes mode )
		{
			if( target == null ) throw new ArgumentNullException( "target" );
			if( keyword == null ) throw new ArgumentNullException( "keyword" );

			// When the target is unchanged, no record is made and TargetChanged is not raised;
			// only the keyword is applied.
			if( target != this.Target )
			{
				// The snapshot is taken before the client target changes, so it holds the location
				// being left and its keyword.
				var record = new MoveRecord( this );
				switch( mode )
				{
					case MoveModes.Normal:
						// The empty node is not recorded, so moving back can never return to it.
						if( this.Target.Id != EmptyNode.GetInstance().Id )
						{
							this.backs.PushLast( record );
							// Trims the oldest record: with MoveRecordCount 32, the 33rd push
							// drops the first. Under the Zero config each push is removed at once,
							// so there is no back history.
							if( this.config.MoveRecordCount < this.backs.Count ) this.backs.PopFirst();
						}
						// A fresh navigation makes any forward history stale.
						this.forwards.Clear();
						break;

					case MoveModes.Forward:
						this.backs.PushLast( record );
						break;

					case MoveModes.Back:
						this.forwards.PushLast( record );
						break;
				}
				// The client receives the heavy-level resolution of the target, and later records
				// snapshot this resolved node.
				this.client.Target = this.resolver.ResolveLink( target, LinkLevels.Heavy );
				if( this.TargetChanged != null ) this.TargetChanged( this, EventArgs.Empty );
			}
			// Runs even when the target is unchanged, so MoveTo with the same node just changes
			// the keyword.
			this.Keyword = keyword;
		}

		[NotifyProperty]
		public string Keyword
		{
			get
			{
				return this.client.Keyword;
			}
			set
			{
				if( this.Keyword == value ) return;
				this.client.Keyword = value;
				if( this.KeywordChanged != null ) this.KeywordChanged( this, EventArgs.Empty );
			}
		}
		public event EventHandler KeywordChanged;

		public IFinder TemporaryFinder
		{
			get
			{
				return this.client.TemporaryFinder;
			}
			set
			{
				this.client.TemporaryFinder = value;
			}
		}

		public IFinder CurrentFinder
		{
			get
			{
				return this.client.CurrentFinder;
			}
		}

		public CmdLineConfig Config
		{
			get
			{
				return this.config;
			}
			// A new config recomputes the fetch count and trims back history to the new limit at
			// once.
			set
			{
				if( value == null ) throw new ArgumentNullException( "value" );
				this.config = value;
				this.UpdateClientQueryCount();
				while( this.config.MoveRecordCount < this.backs.Count ) this.backs.PopFirst();
			}
		}

		public CmdLineActivity Activity
		{
			get
			{
				return this.activity;
			}
			set
			{
				this.activity = value;
				this.UpdateClientQueryCount();
				// Inactive clears the association flag; other activities leave it as it was rather
				// than arming it.
				this.canAssociateKeyword &= value != CmdLineActivity.Inactive;
			}
		}

		[NotifyProperty]
		public bool Running
		{
			get
			{
				return this.client.Running;
			}
		}
		public event EventHandler RunningChanged;

		[NotifyProperty]
		public bool Limited
		{
			get
			{
				return this.limited;
			}
			private set
			{
				if( this.limited == value ) return;
				this.limited = value;
				if( this.LimitedChanged != null ) this.LimitedChanged( this, EventArgs.Empty );
			}
		}
		public event EventHandler LimitedChanged;
		/// <summary>
		/// Called after running state, inserted results or the query count change, because any of
		/// these can flip the value.
		/// </summary>
		private void UpdateLimited()
		{
			// Limited means results are still being fetched, the selection is settled, and the
			// client's query count is already reached, so fetching is held back by it.
			this.Limited = this.Running && this.listUI.SelectedItemsCompleted && !( this.client.Results.Count < this.client.QueryCount );
		}

		[NotifyProperty]
		public bool Updating
		{
			get
			{
				return this.client.Updating;
			}
		}
		public event EventHandler UpdatingChanged;

		public ListUI< FinderResult > ListUI
		{
			get
			{
				return this.listUI;
			}
		}

		public void WaitForSelectedItemsCompleted( TimeLimit limit )
		{
			this.WaitForSelectedItemsCompleted( limit, () => false );
		}
		/// <summary>
		/// isWaiting makes UpdateClientQueryCount fetch for the selection even when inactive. The
		/// loop ends when the selection settles, when isEndWait returns true, or when
		/// WaitForNextResult returns false. The finally block restores the normal count.
		/// </summary>
		private void WaitForSelectedItemsCompleted( TimeLimit limit, Func< bool > isEndWait )
		{
			this.isWaiting = true;
			try
			{
				this.UpdateClientQueryCount();
				while( !this.listUI.SelectedItemsCompleted )
				{
					if( isEndWait() ) break;
					if( !this.client.WaitForNextResult( limit ) ) break;
				}
			}
			finally
			{
				this.isWaiting = false;
				this.UpdateClientQueryCount();
			}
		}

		public FinderResult GetSelectedItem( TimeLimit limit )
		{
			// Stops waiting as soon as more than one item is selected, because the
			// multiple-selection error below would follow anyway.
			this.WaitForSelectedItemsCompleted( limit, () => this.listUI.SelectedItems.Count() > 1 );
			// Throws if the selection is still unsettled, empty or multiple. SelectedItemsQueried
			// is raised only when exactly one item is returned.
			if( !this.listUI.SelectedItemsCompleted ) throw new Exception( "選択項目が確定していません。" );
			var selectedItems = this.listUI.SelectedValues.ToArray();
			if( selectedItems.Length == 0 ) throw new Exception( "選択項目がありません。" );
			if( selectedItems.Length > 1 ) throw new Exception( "複数の項目が選択されています。" );
			if( this.SelectedItemsQueried != null ) this.SelectedItemsQueried( this, EventArgs.Empty );
			return selectedItems[ 0 ];
		}

		/// <summary>
		/// Waits with no early exit. The returned array may be empty, because only an unsettled
		/// selection throws.
		/// </summary>
		public FinderResult[] GetSelectedItems( TimeLimit limit )
		{
			this.WaitForSelectedItemsCompleted( limit );
			if( !this.listUI.SelectedItemsCompleted ) throw new Exception( "選択項目が確定していません。" );
			if( this.SelectedItemsQueried != null ) this.SelectedItemsQueried( this, EventArgs.Empty );
			return this.listUI.SelectedValues.ToArray();
		}
		public event EventHandler SelectedItemsQueried;

		public void Reload()
		{
			this.client.Reload( this.resolver );
		}

		public void Enter( TimeLimit limit )
		{
			this.EnterTo( this.GetSelectedItem( limit ).Node );
		}
		/// <summary>
		/// Resolves the link chain at pure level, then heavy at depth 1, then normal level. A
		/// folder is entered directly. Any other node moves to its parent with the item name as
		/// keyword, and the item is focused.
		/// </summary>
		public void EnterTo( INode target )
		{
			if( target == null ) throw new ArgumentNullException( "target" );
			var item = target;
			item = this.resolver.ResolveLink( item, LinkLevels.Pure );
			item = this.resolver.ResolveLink( item, LinkLevels.Heavy, 1 );
			var temp = this.resolver.ResolveLink( item, LinkLevels.Normal );
			if( temp.FolderLevel != FolderLevels.None )
			{
				this.MoveTo( temp );
			}
			else
			{
				temp = this.resolver.GetNodeById( item.Parent );
				// Also refuses the move when link resolution left the node unchanged and its
				// parent is already the current target, since the move would change nothing.
				if(temp == null || ( item.Id == target.Id && temp.Id == this.Target.Id ) ) throw new Exception( "選択項目に移動できません。" );
				this.MoveTo( temp, item.Name );
				this.SetFocusFirst( item );
			}
		}
		/// <summary>
		/// The folder being left is captured first, so it can be focused inside the parent after
		/// the move.
		/// </summary>
		public void UpToParent()
		{
			var parent = this.resolver.GetUIParent( this.Target );
			if( parent == null ) throw new Exception( "親フォルダに移動できません。" );
			var node = this.Target;
			this.MoveTo( parent );
			this.SetFocusFirst( node );
		}

		/// <summary>
		/// One-shot: returns the keyword once, then null until client_ReFinded arms the flag again.
		/// </summary>
		public string QueryAssociateKeyword()
		{
			if( this.canAssociateKeyword )
			{
				this.canAssociateKeyword = false;
				return this.Keyword;
			}
			return null;
		}

		public void UnsetAssociateKeyword()
		{
			this.canAssociateKeyword = false;
		}
		public void RecordHistory( ICmdRecorder recorder )
		{
			if( recorder == null ) throw new ArgumentNullException( "recorder" );
			if( this.Target == null ) return;
			// The keyword comes from QueryAssociateKeyword, so a later record or unrecord call
			// passes null unless a re-run re-armed the flag.
			recorder.Record( this.Target, this.QueryAssociateKeyword(), this.listUI.SelectedValues.ToArray() );
		}
		public void UnrecordHistory( ICmdRecorder recorder )
		{
			if( recorder == null ) throw new ArgumentNullException( "recorder" );
			if( this.Target == null ) return;
			recorder.Unrecord( this.Target, this.QueryAssociateKeyword(), this.ListUI.SelectedValues.ToArray() );
		}

		public IFinderClientUpdate BeginUpdate( bool runInUpdate )
		{
			return this.client.BeginUpdate( runInUpdate );
		}

		/// <summary>
		/// ItemsCompleted is updated before RunningChanged is raised, so listeners see a consistent
		/// list; Limited is refreshed last.
		/// </summary>
		private void client_RunningChanged( object sender, EventArgs e )
		{
			this.listUI.ItemsCompleted = !this.client.Running;
			if( this.RunningChanged != null ) this.RunningChanged( this, EventArgs.Empty );
			this.UpdateLimited();
		}
		private void client_UpdatingChanged( object sender, EventArgs e )
		{
			if( this.UpdatingChanged != null ) this.UpdatingChanged( this, EventArgs.Empty );
		}
		/// <summary>
		/// After a search re-runs, focus returns to the first result. Association is armed only for
		/// a non-empty keyword while not Inactive.
		/// </summary>
		private void client_ReFinded( object sender, EventArgs e )
		{
			this.listUI.FocusFirst();
			this.canAssociateKeyword = this.Keyword.Length != 0 && this.activity != CmdLineActivity.Inactive;
		}
		private void listUI_SelectedItemsCompletedChanged( object sender, EventArgs e )
		{
			this.UpdateClientQueryCount();
		}
		private void listUI_SelectedItemsChanged( object sender, EventArgs e )
		{
			if( this.listUI.SelectedItems.Count() > 1 ) this.canAssociateKeyword = false;
		}
		private void listUI_IsSelectAllChanged( object sender, EventArgs e )
		{
			if( this.listUI.IsSelectAll ) this.canAssociateKeyword = false;
			this.UpdateClientQueryCount();
		}
		private void listUI_FocusAtInvoked( object sender, EventArgs e )
		{
			this.canAssociateKeyword = false;
		}
		private void listUI_FocusedItemChanged( object sender, EventArgs e )
		{
			this.UpdateClientQueryCount();
		}
		private void Results_ItemsRemoved( object sender, RangeEventArgs args )
		{
			this.UpdateClientQueryCount();
		}
		private void Results_ItemsInserted( object sender, RangeEventArgs args )
		{
			this.UpdateLimited();
		}
		/// <summary>
		/// Inactive and not waiting gives 0. Active starts from config.QueryCount. An unsettled
		/// selection needs all results under select-all, or at least 1 otherwise. Active then
		/// covers the focused index plus prefetch. Example: QueryCount 10, PrefetchCount 5,
		/// FocusedIndex 12 and a settled selection give max(18, 10) = 18.
		/// </summary>
		private void UpdateClientQueryCount()
		{
			var queryCount = 0;
			if( this.activity != CmdLineActivity.Inactive || this.isWaiting )
			{
				if( this.activity == CmdLineActivity.Active )
				{
					queryCount = this.config.QueryCount;
				}
				if( !this.listUI.SelectedItemsCompleted )
				{
					if( this.ListUI.IsSelectAll ) queryCount = int.MaxValue;
					else queryCount = Math.Max( queryCount, 1 );
				}
				if( this.activity == CmdLineActivity.Active )
				{
					queryCount = Math.Max( this.ListUI.FocusedIndex + 1 + this.config.PrefetchCount, queryCount );
				}
			}
			this.client.QueryCount = queryCount;
			this.UpdateLimited();
		}
		/// <summary>
		/// Only an existing node installs a FixedFirstFinder wrapping Finder as TemporaryFinder,
		/// keyed by its generalized id or its own id. The focus predicate then matches a result
		/// whose normal-level link target or generalized id equals that id.
		/// </summary>
		private void SetFocusFirst( INode node )
		{
			NodeId id;
			if( NodeProperties.IsExists.GetValue( node ) )
			{
				id = NodeProperties.GeneralizedNodeId.GetValue( node );
				if( id == null ) id = node.Id;
				this.TemporaryFinder = new FixedFirstFinder( id, this.Finder );
			}
			else id = null;
			this.listUI.FocusFirst( ( r ) =>
				{
					var linkTarget = NodeProperties.GetLinkTarget( r.Node, LinkLevels.Normal );
					if( linkTarget != null && linkTarget == id ) return true;
					var generalized = NodeProperties.GeneralizedNodeId.GetValue( r.Node );
					if( generalized == null ) generalized = r.Node.Id;
					if( generalized == id ) return true;
					return false;
				} );
		}

		/// <summary>
		/// Snapshot of a location for the back and forward history.
		/// </summary>
		private struct MoveRecord
		{
			public readonly INode Target;
			public readonly string Keyword;

			public MoveRecord( CmdLine cmdLine )
			{
				this.Target = cmdLine.Target;
				this.Keyword = cmdLine.Keyword;
			}
		}
		private enum MoveModes
		{
			Normal,
			Back,
			Forward,
		}

		private readonly ListUI< FinderResult > listUI = new ListUI< FinderResult >();
		private readonly NodeResolver resolver;
		private CmdLineActivity activity = CmdLineActivity.Inactive;
		/// <summary>
		/// Both deques keep their newest record at the end. Back history is trimmed from the front
		/// to config.MoveRecordCount.
		/// </summary>
		private Deque< MoveRecord > backs = new Deque< MoveRecord >();
		private Deque< MoveRecord > forwards = new Deque< MoveRecord >();
		private readonly FinderClient client;
		/// <summary>
		/// Zero keeps back history and the base fetch count at zero until a real config is
		/// assigned.
		/// </summary>
		private CmdLineConfig config = CmdLineConfig.Zero;
		private bool isWaiting;
		private bool limited;
		private bool canAssociateKeyword;
	}
}
