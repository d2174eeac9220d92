using BepInEx;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterBots.Tests;

/// <summary>
/// Plays the loader's part: one Load() per test process, as Harmony patches are process-wide.
/// </summary>
public static class Host
{
    private static readonly Lazy<string> s_loadLog = new(() =>
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "BetterBotsTests", Guid.NewGuid().ToString());
        return CaptureLog(() => new BetterBots().Load());
    });

    /// <summary>
    /// What the plug-in logged while it loaded.
    /// </summary>
    public static string LoadLog => s_loadLog.Value;

    public static string CaptureLog(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
