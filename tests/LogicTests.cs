/*
 * Checks beating rules, move generation, triple kickers, scoring and a one-move search on small
 * hand-built positions.
 */
using PdkFriendServer.Logic;
using Xunit;

public class LogicTests
{
    // Ranks are indexes: 0 is the 3, 11 the A, 12 the 2.
    static int[] Hand(params int[] ranks)
    {
        var hand = new int[13];
        foreach (var r in ranks) hand[r]++;
        return hand;
    }

    static IEnumerable<string> Moves(int[] hand, Play last = null) => PdkState.Moves(hand, last).Select(m => m.ToString());

    [Fact]
    public void Beating()
    {
        var pairs = new Play(Kind.Pairs, 0, 2, []);
        Assert.True(new Play(Kind.Pairs, 1, 2, []).Beats(pairs));
        Assert.False(new Play(Kind.Pairs, 1, 3, []).Beats(pairs));
        Assert.False(new Play(Kind.Straight, 1, 2, []).Beats(pairs));
        Assert.True(new Play(Kind.Bomb, 0, 1, []).Beats(new Play(Kind.Straight, 7, 5, [])));
    }

    [Fact]
    public void Sequences()
    {
        // There is no pair, and four ranks are one short of a straight, so only singles remain.
        Assert.Equal(["3", "4", "5", "6"], Moves(Hand(0, 1, 2, 3)));
        // A run stops before the 2, and strings longer than two characters are only the straights.
        Assert.Equal(["10 J Q K A"], Moves(Hand(7, 8, 9, 10, 11, 12)).Where(m => m.Length > 2));
    }

    [Fact]
    public void MustPlay()
    {
        var single5 = new Play(Kind.Single, 2, 1, [2]);
        Assert.Equal(["9"], Moves(Hand(0, 6), single5));
        // Neither 3 nor 4 beats the 5, so the pass is the only move.
        Assert.Equal(["过"], Moves(Hand(0, 1), single5));
    }

    [Fact]
    public void TripleAtTheEnd()
    {
        Assert.Contains("5 5 5 3", Moves(Hand(2, 2, 2, 0)));
        Assert.Contains("5 5 5 3 3", Moves(Hand(2, 2, 2, 1, 0, 0)));
        // A triple of four 5s has no other cards to take and is not the whole hand, so it is
        // dropped.
        Assert.Equal(["5", "5 5", "5 5 5 5"], Moves(Hand(2, 2, 2, 2)));
    }

    [Fact]
    public void NeverPlayedPaysDouble()
    {
        var state = new PdkState { Hands = [new int[13], Hand(0, 1, 2), Hand(0, 1, 2, 3, 4)], Winner = 0, Played = [true, true, false] };
        // Seat 1 played and pays 3 for 3 cards; seat 2 never played and pays 10 for 5; the winner
        // takes 13.
        Assert.Equal([13, -3, -10], state.Scores());
    }

    [Fact]
    public void SearchGoesOutAtOnce()
    {
        var full = Enumerable.Repeat(1, 13).ToArray();
        var state = new PdkState { Hands = [Hand(2, 3, 4, 5, 6), full, full] };
        // The 5 to 9 straight empties seat 0's hand and wins at once.
        Assert.Equal("5 6 7 8 9", Ismcts.Choose(state, new Random(1), 800).ToString());
    }
}
