/*
 * Runs the program's entry point with command-line arguments and checks the files it writes to the
 * working directory.
 */
using PdkFriendServer.GlobalManager;
using Xunit;

// The jobs share the working directory and the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    static void Run(params string[] args) => typeof(PdkGameMain).Assembly.EntryPoint!.Invoke(null, [args]);

    [Fact]
    public void OneGame()
    {
        Run("42");
        var log = File.ReadAllLines("output.txt");
        // Each hand line is the seat tag plus 16 cards.
        for (int seat = 0; seat < 3; seat++) Assert.Equal(17, log[seat].Split(' ').Length);
        Assert.StartsWith("P0 ", log[3]);
        // The three scores on the result line sum to zero.
        Assert.Equal(0, log[^1].Split(' ')[^3..].Sum(s => int.Parse(s)));
        // The same seed must reproduce the log exactly.
        Run("42");
        Assert.Equal(log, File.ReadAllLines("output.txt"));
    }

    [Fact]
    public void StressRun()
    {
        Run("--stress", "2");
        var summary = File.ReadAllText("stress_summary.txt");
        Assert.Contains("Rounds: 2/2", summary);
        Assert.Contains("Errors: 0", summary);
        var round = File.ReadAllLines("stress_logs/round_00001.txt");
        Assert.StartsWith("[ISMCTS] ", round[0]);
        Assert.StartsWith("胜者 ", round[^1]);
    }
}
