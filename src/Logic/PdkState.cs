namespace PdkFriendServer.Logic;

public enum Kind { Pass, Single, Pair, Pairs, Straight, Triple, Plane, Bomb }

// A play: its kind, lowest rank (0 is the 3, 12 the 2), how many ranks it runs over, and its cards.
public record Play(Kind Kind, int Rank, int Len, int[] Cards)
{
    public static readonly Play Pass = new(Kind.Pass, 0, 0, []);

    public bool Beats(Play? last) => last == null
        || (Kind == Kind.Bomb ? last.Kind != Kind.Bomb || Rank > last.Rank
            : Kind == last.Kind && Len == last.Len && Rank > last.Rank);

    public override string ToString() => Kind == Kind.Pass ? "过" : PdkState.Show(Cards);
}

// The three hands as a count per rank, whose turn it is and the play to beat.
public class PdkState
{
    static readonly string[] Names = "3 4 5 6 7 8 9 10 J Q K A 2".Split(' ');

    // Cards per rank, fewest and most ranks in a row for each kind.
    static readonly (Kind Kind, int Width, int MinLen, int MaxLen)[] Shapes =
    [
        (Kind.Single, 1, 1, 1), (Kind.Pair, 2, 1, 1), (Kind.Pairs, 2, 2, 12), (Kind.Straight, 1, 5, 12),
        (Kind.Triple, 3, 1, 1), (Kind.Plane, 3, 2, 12), (Kind.Bomb, 4, 1, 1),
    ];

    public int[][] Hands = [new int[13], new int[13], new int[13]];
    public int Turn, LastSeat, Winner = -1;
    public Play? Last;
    public bool[] Played = new bool[3];

    public static PdkState Deal(Random rng)
    {
        // 3 to K four times, three A and one 2: 48 cards, 16 a seat.
        var deck = Enumerable.Range(0, 48).Select(i => i < 44 ? i / 4 : i < 47 ? 11 : 12).ToArray();
        rng.Shuffle(deck);
        var state = new PdkState();
        for (int i = 0; i < 48; i++) state.Hands[i / 16][deck[i]]++;
        return state;
    }

    public static string Show(IEnumerable<int> ranks) => string.Join(" ", ranks.Select(r => Names[r]));

    public static IEnumerable<int> Cards(int[] hand) => Enumerable.Range(0, 13).SelectMany(r => Enumerable.Repeat(r, hand[r]));

    public List<Play> Moves() => Moves(Hands[Turn], Last);

    // 有牌必压: the pass alone only when no play beats the last one.
    public static List<Play> Moves(int[] hand, Play? last)
    {
        var moves = new List<Play>();
        int total = hand.Sum();
        foreach (var (kind, width, minLen, maxLen) in Shapes)
            for (int r = 0; r < 13; r++)
                for (int len = 1; len <= maxLen && r + len <= (len > 1 ? 12 : 13) && hand[r + len - 1] >= width; len++) // no run holds the 2
                {
                    if (len < minLen) continue;
                    var cards = Enumerable.Range(r * width, len * width).Select(i => i / width).ToList();
                    // A triple's other cards are the lowest held outside its ranks; fewer only as the last cards.
                    int missing = width == 3 ? 2 * len : 0;
                    for (int i = 0; i < 13; i++)
                        if (i < r || i >= r + len)
                            for (int k = 0; k < hand[i] && missing > 0; k++, missing--) cards.Add(i);
                    var play = new Play(kind, r, len, cards.ToArray());
                    if ((missing == 0 || cards.Count == total) && play.Beats(last)) moves.Add(play);
                }
        if (moves.Count == 0) moves.Add(Play.Pass);
        return moves;
    }

    public void Apply(Play play)
    {
        if (play.Kind != Kind.Pass)
        {
            foreach (var c in play.Cards) Hands[Turn][c]--;
            Last = play;
            LastSeat = Turn;
            Played[Turn] = true;
            if (Hands[Turn].Sum() == 0) Winner = Turn;
        }
        Turn = (Turn + 1) % 3;
        // The other two have passed: the seat that played last leads again.
        if (Turn == LastSeat) Last = null;
    }

    public PdkState Copy() => new()
    {
        Hands = Hands.Select(h => (int[])h.Clone()).ToArray(),
        Turn = Turn, LastSeat = LastSeat, Winner = Winner, Last = Last, Played = (bool[])Played.Clone(),
    };

    // Each loser pays a point per card left, doubled when it never played (关); the winner takes the sum.
    public int[] Scores()
    {
        var scores = Enumerable.Range(0, 3).Select(s => -Hands[s].Sum() * (Played[s] ? 1 : 2)).ToArray();
        scores[Winner] = -scores.Sum();
        return scores;
    }
}
