/*
 * Models cards, a multi-deck shoe and a small move record, separately from the wire-value card
 * types. A Deck builds its cards once at construction in a fixed order, and Reset rebuilds and
 * then shuffles them. Draw always takes from the front of the list. Card.From and add_a_deck give
 * each card a Sort_order of rank times four plus suit, or 1 for a joker.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
using Core;
using Core.Web;

namespace hfLogic;

public class Touchpoint
{
	public int X_pos { get; set; }
	public int Y_pos { get; set; }
	public int X_size { get; set; }
	public int Y_size { get; set; }

	public Touchpoint(int x_pos, int y_pos, int x_size, int y_size)
	{
		X_pos  = x_pos;
		Y_pos  = y_pos;
		X_size = x_size;
		Y_size = y_size;
	}
}


public class Card
{
	public Suit Suit { private set; get; }

	public Rank Rank { set; get; }

	public bool Bright { set; get; }

	public int Sort_order { set; get; } = -1;

	public Card(Suit suit, Rank rank, bool bright, int sort_order )
	{
		this.Suit = suit;
		Rank = rank ;
		Bright = true;
		Sort_order = sort_order;
	}

	public override string ToString()
	{
		return $"{Rank} of {Suit}";
	}

	/// <summary>
	/// Counts ranks whose integer value lies from 2 to 10 at that value, the three face ranks as 10
	/// and the ace as 11. Any other rank, the joker included, is worth 0.
	/// </summary>
	public int GetValue()
	{
		return Rank switch
		{
			var r when (int)r >= 2 && (int)r <= 10 => (int)r,

			Rank.King  or
			Rank.Queen or
			Rank.Jack  => 10,

			Rank.Ace   => 11,
			_ => 0
		};
	}

	private static readonly Rank[] ranks = Enum.GetValues<Rank>();

	private static readonly Suit[] suits = Enum.GetValues<Suit>();

	public static Card From(int c)
	{
		if(c == 1)
		{
			return new Card(Suit.None, Rank.Joker, true, c);
		}

		// Relies on Enum.GetValues returning the ranks in ascending order. Example: c = 13
		// gives ranks[2] and suits[1], Three of Diamonds.
		Rank rank = ranks[(c/4) - 1];
		Suit suit = suits[c%4];

		return new Card(suit, rank, true, c);
	}


}


public class Deck
{
	public List<Card> cards;
	public int	  CardsRemaining;
	private Random rng = new Random();

	/// <summary>
	/// The deck is left in build order, suit by suit, until Shuffle or Reset is called.
	/// </summary>
	public Deck()
	{
		cards = new List<Card>();
		Initialize();
	}

	private void Initialize()
	{
		cards.Clear();
		// Builds five copies of the deck into one shoe.
		add_a_deck(5);
	}

	/// <summary>
	/// Each copy holds every suit but None crossed with every rank but the joker and the two card
	/// backs, followed by two jokers.
	/// </summary>
	private void add_a_deck(int quantity)
	{
		for (int c = 0; c < quantity; c++)
		{
			foreach (Suit suit in Enum.GetValues(typeof(Suit)))
			{
				if (suit == Suit.None) continue;

				foreach (Rank rank in Enum.GetValues(typeof(Rank)))
				{
					if (rank == Rank.Joker || rank == Rank.Red_back || rank == Rank.Blue_back) continue;

					cards.Add(new Card(suit, rank, true, ((int)rank * 4 + (int)suit)));
				}
			}
			cards.Add(new Card(Suit.None, Rank.Joker, true, 1));
			cards.Add(new Card(Suit.None, Rank.Joker, true, 1));
		}
	}

	/// <summary>
	/// Runs a Fisher–Yates pass: from the end of the list toward the front, each position is
	/// swapped with a random position at or below it.
	/// </summary>
	public void Shuffle()
	{
		int n = cards.Count;
		while (n > 1)
		{
			n--;
			int k = rng.Next(n + 1);
			Card temp = cards[k];
			cards[k] = cards[n];
			cards[n] = temp;
		}
	}

	/// <summary>
	/// Takes the first card of the deck; an empty deck is given an ace of clubs first.
	/// </summary>
	public Card Draw()
	{
		if (cards.Count == 0)
		{
			cards.Add(new Card(Suit.Clubs, Rank.Ace, true, 1));
		}
		Card card = cards[0];
		cards.RemoveAt(0);
		return card;
	}

	public void Reset()
	{
		Initialize();
		Shuffle();
	}

	public override string ToString()
	{
		return $"Deck with {cards.Count} cards remaining.";
	}
}

/// <summary>
/// A record of one card move: the card, where it came from and where it went.
/// </summary>
public class undo
{
	public int card = -1;
	public int dest = -1;
	public int source = -1;

	public undo(){}

}
