/*
 * Chains finders so that one finder's result batches come before the next finder's. Concat
 * flattens nested ConcatFinders and drops EmptyFinders, then rebuilds a right-nested chain. Find
 * yields the first part's batches, an empty batch, then the next part's batches. Apply rebuilds
 * the pair only when at least one part changed.
 */
using System;
using System.Collections.Generic;
using FrozenLib.Collections;

namespace O2Lib
{
	public sealed class ConcatFinder : FinderBase
	{
		public static IFinder Concat( params IFinder[] items )
		{
			return Concat( ( IEnumerable< IFinder > )items );
		}
		public static IFinder Concat( IEnumerable< IFinder > items )
		{
			if( items == null ) throw new ArgumentNullException( "items" );
			var list = new List< IFinder >();
			foreach( var item in items ) list.AddRange( Split( item ) );
			// No finders gives the EmptyFinder instance, and a single finder is returned
			// unwrapped.
			if( list.Count == 0 ) return EmptyFinder.GetInstance();
			// Builds from the end: [A, B, C] becomes ConcatFinder(A, ConcatFinder(B, C)).
			IFinder result = list[ list.Count - 1 ];
			for( int i = list.Count - 2; i >= 0; i-- )
			{
				result = new ConcatFinder( list[ i ], result );
			}
			return result;
		}
		public static IEnumerable< IFinder > Split( IFinder finder )
		{
			if( finder == null ) throw new ArgumentNullException( "finder" );
			// EmptyFinders contribute nothing. Recursion keeps the leaf finders in left-to-right
			// order.
			if( finder is EmptyFinder ) yield break;
			var concatFinder = finder as ConcatFinder;
			if( concatFinder == null )
			{
				yield return finder;
				yield break;
			}
			foreach( var item in Split( concatFinder.first ) ) yield return item;
			foreach( var item in Split( concatFinder.next ) ) yield return item;
		}

		public ConcatFinder( IFinder first, IFinder next )
		{
			if( first == null ) throw new ArgumentNullException( "first" );
			if( next == null ) throw new ArgumentNullException( "next" );
			this.first = first;
			this.next = next;
		}

		protected override IEnumerable< FinderResult[] > FindImpl( INode target, DateTime time, string keyword )
		{
			foreach( var item in this.first.Find( target, time, keyword ) ) yield return item;
			// An empty batch is yielded between the two parts, so each boundary in the chain gets
			// one.
			yield return EmptyArray< FinderResult >.Default;
			foreach( var item in this.next.Find( target, time, keyword ) ) yield return item;
		}

		protected override IFinder ApplyImpl( Func< IFinder, IFinder > apply )
		{
			var first = this.first.Apply( apply );
			var next = this.next.Apply( apply );
			// Null from both parts means nothing changed and is passed upward. Otherwise an
			// unchanged part keeps its original finder.
			if( first == null && next == null ) return null;
			first = first ?? this.first;
			next = next ?? this.next;
			return new ConcatFinder( first, next );
		}

		private readonly IFinder first;
		private readonly IFinder next;
	}
}
