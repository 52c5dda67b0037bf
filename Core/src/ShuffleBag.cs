namespace Core
{
	/// <summary>
	/// A deck of <c>Count</c> indices, drawn one at a time with no repeats until the
	/// deck is empty, then reshuffled — so play never depletes. The classic rotation bag: we
	/// never hand the same recently-played index twice in a row (when there are at least two
	/// to choose from), and every index gets played before any repeats.
	/// </summary>
	public sealed class ShuffleBag
	{
		private readonly List<int> _bag = new( );
		private readonly Random    _rng;
		private readonly bool      _avoidAdjacentRepeat;
		private int                _last = -1;

		public int Count { get; }

		public ShuffleBag( int count, bool avoidAdjacentRepeat = true, Random rng = null )
		{
			if( count <= 0 )
				throw new ArgumentOutOfRangeException( nameof(count), "ShuffleBag needs at least one value." );
			Count                 = count;
			_avoidAdjacentRepeat  = avoidAdjacentRepeat;
			_rng                  = rng ?? new Random( );
		}

		/// <summary>
		/// Draw the next index. Refills from a fresh shuffle when exhausted; if the next pick
		/// would repeat immediately, it's swapped with an earlier one in the deck.
		/// </summary>
		public int Next( )
		{
			// With a single index there is nothing to shuffle or avoid, so the deck is bypassed.
			if( Count == 1 ) return 0;

			if( _bag.Count == 0 )
				Refill( );

			// Take from the end — O(1) removal (order within the deck is already random).
			int i = _bag.Count - 1;
			// The Count > 1 check leaves a repeat in place when it is the only card left; e.g.
			// with Count 3, the last card of one deck can still match the first of the next only
			// if no other card remains to swap.
			if( _avoidAdjacentRepeat && _bag[i] == _last && _bag.Count > 1 )
			{
				// Swap with a random earlier slot so the repeat shifts elsewhere in the deck.
				int swap = _rng.Next( _bag.Count - 1 );
				(_bag[i], _bag[swap]) = (_bag[swap], _bag[i]);
			}

			// i still indexes the end slot after a swap, so picked is whatever was swapped in.
			int picked = _bag[i];
			_bag.RemoveAt( i );
			_last = picked;
			return picked;
		}

		// (Re)fill the deck with 0..Count-1 and shuffle it (Fisher–Yates).
		private void Refill( )
		{
			for( int i = 0; i < Count; i++ )
				_bag.Add( i );
			// Fisher–Yates: j is drawn from 0..i inclusive, so each permutation is equally likely.
			for( int i = _bag.Count - 1; i > 0; i-- )
			{
				int j = _rng.Next( i + 1 );
				(_bag[i], _bag[j]) = (_bag[j], _bag[i]);
			}
		}
	}
}
