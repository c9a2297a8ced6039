/*
 * Console entry point that either plays one bot-only game or, with "--stress", runs many games in
 * a row and logs each one. In stress mode each round builds a fresh PdkGameMain in bot mode and
 * sends console output to a per-round file while Test runs. That file is then merged with
 * output.txt, if present, into a single round log. Rounds run one after another because every
 * round shares the one output.txt in the working directory, which is cleared before and after each
 * round. Failures are counted and written to stress_errors.txt, and totals go to the console and
 * stress_summary.txt.
 */
using PdkFriendServer.GlobalManager;
using PdkFriendServer.Logic;

namespace zennonex;

internal class Program
{
    private static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "--stress")
        {
            // The round count defaults to 100, and int.Parse throws if the second argument is not
            // a number.
            int total = args.Length > 1 ? int.Parse(args[1]) : 100;
            RunStressTest(total);
            return;
        }

        Console.WriteLine("=== ELLAZA Console Mode - 跑得快 Bot对局 (3人自动) ===");
        Console.WriteLine("牌型：关牌玩法 16张/人 | 策略：ISMCTS 800sims");
        Console.WriteLine("压测: dotnet run --project ellaza-console -- --stress 1000");
        Console.WriteLine();

        var game = new PdkGameMain(null);
        game.BotMode = true;
        // Without "--stress", the first argument, or an empty string if there is none, is passed
        // to Test.
        game.Test(args.Length > 0 ? args[0] : "");
    }

    private static void RunStressTest(int totalRounds)
    {
        string logDir = "stress_logs";
        if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);

        // Results from an earlier run are removed first; File.Delete does nothing when the file is
        // absent.
        foreach (var f in Directory.GetFiles(logDir, "round_*.txt")) File.Delete(f);
        File.Delete("stress_errors.txt");
        File.Delete("stress_summary.txt");

        Console.WriteLine($"=== PdkBot Stress Test: {totalRounds} rounds ===");
        Console.WriteLine($"Logs: {logDir}/");
        Console.WriteLine($"Start: {DateTime.Now:HH:mm:ss}");
        Console.WriteLine();

        int completed = 0;
        int errors = 0;
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var errWriter = new StreamWriter("stress_errors.txt", append: true) { AutoFlush = true };

        for (int i = 1; i <= totalRounds; i++)
        {
            var roundTime = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var game = new PdkGameMain(null) { BotMode = true };
                // The D5 format pads the index, so round 7 gives round_00007.txt and the files
                // sort in order.
                string roundFile = $"{logDir}/round_{i:D5}.txt";
                if (File.Exists("output.txt")) File.Delete("output.txt");

                // 捕获 ISMCTS 思考输出（Console.Out 在游戏逻辑中被使用）
                string ismctsFile = $"{logDir}/round_{i:D5}_ismcts.txt";
                var origOut = Console.Out;
                using (var ismctsWriter = new StreamWriter(ismctsFile) { AutoFlush = true })
                {
                    // Console output is redirected for the round, and the finally block restores
                    // it even if the game throws.
                    Console.SetOut(ismctsWriter);
                    try
                    {
                        game.Test("");
                    }
                    finally
                    {
                        Console.SetOut(origOut);
                    }
                }

                // 合并牌局日志 + ISMCTS评估
                using (var combined = new StreamWriter(roundFile, append: false))
                {
                    if (File.Exists(ismctsFile))
                    {
                        // The redirected console text comes first in the combined log, followed by
                        // output.txt.
                        combined.Write(File.ReadAllText(ismctsFile));
                        combined.WriteLine();
                        File.Delete(ismctsFile);
                    }
                    if (File.Exists("output.txt"))
                    {
                        combined.Write(File.ReadAllText("output.txt"));
                    }
                }

                // 清理 output.txt
                if (File.Exists("output.txt")) File.Delete("output.txt");

                completed++;
                roundTime.Stop();
                // Progress prints every 50 rounds and after the last one; the average divides
                // total elapsed time by rounds so far, so 100 s after 50 rounds shows 2.0s/round.
                if (i % 50 == 0 || i == totalRounds)
                {
                    Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] {i}/{totalRounds} rounds | {errors} errors | " +
                        $"avg {sw.Elapsed.TotalSeconds / i:F1}s/round | " +
                        $"last {roundTime.ElapsedMilliseconds}ms");
                }
            }
            catch (Exception ex)
            {
                errors++;
                errWriter.WriteLine($"Round {i}: {ex.GetType().Name}: {ex.Message}");
                errWriter.WriteLine(ex.StackTrace);
                errWriter.WriteLine("---");
                Console.WriteLine($"  R{i} ERROR: {ex.GetType().Name}: {ex.Message}");

                // If output.txt is present, it is kept as the round's _ERROR.txt file for
                // inspection.
                if (File.Exists("output.txt"))
                    File.Move("output.txt", $"{logDir}/round_{i:D5}_ERROR.txt");
            }
        }

        sw.Stop();
        errWriter.Close();

        Console.WriteLine();
        Console.WriteLine($"=== Stress Test Complete ===");
        Console.WriteLine($"Rounds: {completed}/{totalRounds} completed, {errors} errors");
        Console.WriteLine($"Total time: {sw.Elapsed.TotalMinutes:F1} min");
        // This average divides by all rounds, failed ones included, not only completed ones.
        Console.WriteLine($"Avg per round: {sw.Elapsed.TotalSeconds / totalRounds:F1}s");

        string summary = "stress_summary.txt";
        File.WriteAllText(summary,
            $"Rounds: {completed}/{totalRounds}\n" +
            $"Errors: {errors}\n" +
            $"Total: {sw.Elapsed.TotalMinutes:F1}min\n" +
            $"Avg: {sw.Elapsed.TotalSeconds / totalRounds:F1}s/round\n");
    }
}
