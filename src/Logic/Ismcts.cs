/*
 * Picks a move for the seat to play by running the given number of simulations. Each one redeals
 * the other two hands, then descends the tree by an upper-confidence score until it adds one
 * untried move. It then finishes the game with random moves and credits every node on its path.
 * The most-visited first move is returned.
 */
namespace PdkFriendServer.Logic;

// Information Set MCTS: each simulation redeals the unseen cards and walks one shared tree.
public static class Ismcts
{
    class Node
    {
        public Play? Move;
        public int Seat, Visits, Wins, Avail = 1;
        public Dictionary<string, Node> Children = [];
    }

    public static Play Choose(PdkState state, Random rng, int sims)
    {
        var root = new Node();
        for (int i = 0; i < sims; i++)
        {
            var s = Redeal(state, rng);
            var node = root;
            var path = new List<Node>();
            while (s.Winner < 0)
            {
                var moves = s.Moves();
                var untried = moves.Where(m => !node.Children.ContainsKey(m.ToString())).ToList();
                if (untried.Count > 0)
                {
                    var move = untried[rng.Next(untried.Count)];
                    // Seat is read before Apply, so it is the seat that made this move, whose wins
                    // the node counts.
                    path.Add(node.Children[move.ToString()] = new Node { Move = move, Seat = s.Turn });
                    s.Apply(move);
                    break;
                }
                // Children are matched by their cards; availability stands in for the parent's visits.
                var legal = moves.Select(m => node.Children[m.ToString()]).ToList();
                foreach (var c in legal) c.Avail++;
                // Every legal child was visited in the simulation that created it, so Visits is at
                // least 1; e.g. Wins 3, Visits 5, Avail 9 scores 0.6 + 0.7·√(ln 9 / 5) ≈ 1.06.
                path.Add(node = legal.MaxBy(c => (double)c.Wins / c.Visits + 0.7 * Math.Sqrt(Math.Log(c.Avail) / c.Visits))!);
                s.Apply(node.Move!);
            }
            while (s.Winner < 0)
            {
                var moves = s.Moves();
                s.Apply(moves[rng.Next(moves.Count)]);
            }
            foreach (var n in path)
            {
                n.Visits++;
                if (n.Seat == s.Winner) n.Wins++;
            }
        }
        var best = root.Children.Values.MaxBy(c => c.Visits)!;
        Console.WriteLine($"[ISMCTS] P{state.Turn} {sims} sims: {best.Move} visits {best.Visits} win {(double)best.Wins / best.Visits:F2}");
        return best.Move!;
    }

    // The other seats' cards are pooled and dealt back, each seat keeping its count.
    static PdkState Redeal(PdkState state, Random rng)
    {
        var s = state.Copy();
        int a = (s.Turn + 1) % 3, b = (s.Turn + 2) % 3, countA = s.Hands[a].Sum();
        var pool = PdkState.Cards(s.Hands[a]).Concat(PdkState.Cards(s.Hands[b])).ToArray();
        rng.Shuffle(pool);
        s.Hands[a] = new int[13];
        s.Hands[b] = new int[13];
        // The first countA shuffled cards go to seat a and the rest to b: with 5 and 7 cards, pool
        // indexes 0 to 4 go to a.
        for (int i = 0; i < pool.Length; i++) s.Hands[i < countA ? a : b][pool[i]]++;
        return s;
    }
}
