/*
 * Checks what loading the plug-in left behind. It covers the startup log and the exact order of
 * injected component types. It also checks that the applied Harmony patches match the prefix and
 * postfix methods declared in the manual-patches namespace, all under one owner id.
 */
using System.Reflection;
using BetterBots.Components;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using LevelGeneration;
using Xunit;

namespace BetterBots.Tests;

public class LoadTests
{
    [Fact]
    public void Load_RegistersComponentsInOrder_AppliesEveryPatchUnderTheGuid_AndSubscribesTheScanChecker()
    {
        Assert.Contains("Launching Better Bots", Host.LoadLog);
        Assert.Equal(new[] { typeof(MonoBehaviorFixed), typeof(BotRecorder), typeof(PlayerBotDevWheel), typeof(PlayerBotManagerUpdater) }, ClassInjector.RegisteredTypes);

        // Applied and declared patches are compared as sorted type-and-method names, so order is
        // ignored but a missing or extra patch fails.
        var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).SelectMany(info => info.Prefixes.Concat(info.Postfixes)).ToList();
        Assert.All(applied, patch => Assert.Equal("com.east.bb", patch.owner));
        var written = typeof(BetterBots).Assembly.GetTypes()
            .Where(t => t.Namespace == "BetterBots.Patches.ManualPatches")
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            .Where(m => m.IsDefined(typeof(HarmonyPrefix)) || m.IsDefined(typeof(HarmonyPostfix)));
        Assert.Equal(written.Select(m => m.DeclaringType!.Name + "." + m.Name).Order(), applied.Select(p => p.PatchMethod.DeclaringType!.Name + "." + p.PatchMethod.Name).Order());

        // After a session reset, finishing level building must log that the scan checker was
        // activated.
        GameSession.Reset();
        Assert.Contains("bot scan fixer activated", Host.CaptureLog(LG_Factory.FactoryDone));
    }
}
