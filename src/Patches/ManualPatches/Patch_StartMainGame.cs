/*
 * Once StartMainGame finishes its Start method, hands control to BetterBots.OnStartGame.
 */
using HarmonyLib;

namespace BetterBots.Patches.ManualPatches
{
    [HarmonyPatch(typeof(StartMainGame))]
    internal class Patch_StartMainGame
    {
        [HarmonyPostfix]
        [HarmonyPatch("Start")]
        static void PostStart()
        {
            BetterBots.OnStartGame();
        }
    }
}
