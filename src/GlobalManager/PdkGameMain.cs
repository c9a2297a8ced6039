using PdkFriendServer.Logic;

namespace PdkFriendServer.GlobalManager;

// One game between three bots; its log goes to the writer, or to output.txt.
public class PdkGameMain(TextWriter? log)
{
    public bool BotMode { get; set; }

    // A numeric seed replays a game.
    public void Test(string seed)
    {
        var rng = int.TryParse(seed, out var n) ? new Random(n) : new Random();
        // Flushed at each line so a failed round keeps its partial log.
        using var file = log == null ? new StreamWriter("output.txt") { AutoFlush = true } : null;
        var output = log ?? file!;
        var state = PdkState.Deal(rng);
        for (int seat = 0; seat < 3; seat++) output.WriteLine($"P{seat} {PdkState.Show(PdkState.Cards(state.Hands[seat]))}");
        while (state.Winner < 0)
        {
            var moves = state.Moves();
            var play = moves.Count == 1 ? moves[0] : Ismcts.Choose(state, rng, 800);
            output.WriteLine($"P{state.Turn} {play}");
            state.Apply(play);
        }
        output.WriteLine($"胜者 P{state.Winner} 得分 {string.Join(" ", state.Scores())}");
    }
}
