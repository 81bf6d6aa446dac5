/*
 * Holds the limits CmdLine uses: how many back-history records it keeps, its base result count
 * while active, and how far it prefetches past the focused item. Each setter rejects negative
 * values. Zero sets history and query count to zero but keeps the default prefetch of 5.
 */
using System;
using FrozenLib;

namespace O2Lib.Components
{
	public class CmdLineConfig : DeepCloneable< CmdLineConfig >
	{
		/// <summary>
		/// CmdLine starts with this instance until a config is assigned.
		/// </summary>
		public static readonly CmdLineConfig Zero;
		static CmdLineConfig()
		{
			Zero = new CmdLineConfig();
			Zero.MoveRecordCount = 0;
			Zero.QueryCount = 0;
		}

		public int MoveRecordCount
		{
			get
			{
				return this.moveRecordCount;
			}
			set
			{
				if( value < 0 ) throw new ArgumentOutOfRangeException( "value" );
				this.moveRecordCount = value;
			}
		}

		public int QueryCount
		{
			get
			{
				return this.queryCount;
			}
			set
			{
				if( value < 0 ) throw new ArgumentOutOfRangeException( "value" );
				this.queryCount = value;
			}
		}

		public int PrefetchCount
		{
			get
			{
				return this.prefetchCount;
			}
			set
			{
				if( value < 0 ) throw new ArgumentOutOfRangeException( "value" );
				this.prefetchCount = value;
			}
		}

		private int moveRecordCount = 32;
		private int queryCount = 10;
		private int prefetchCount = 5;
	}
}
