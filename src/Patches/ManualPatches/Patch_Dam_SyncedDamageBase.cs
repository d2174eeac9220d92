using Agents;
using BetterBots.Managers;
using HarmonyLib;
using Player;

namespace BetterBots.Patches.ManualPatches
{
	[HarmonyPatch(typeof(Dam_SyncedDamageBase))]
	public class Patch_Dam_SyncedDamageBase
	{
		/// <summary>
		/// Returning false from this Harmony prefix skips the original BulletDamage; returning true
		/// runs it unchanged.
		/// </summary>
		[HarmonyPrefix, HarmonyPatch(nameof(Dam_SyncedDamageBase.BulletDamage))]
		static bool Pre_BulletDamage(Dam_SyncedDamageBase __instance, float dam, Agent sourceAgent)
		{
			if (sourceAgent != null)
			{
				bool noDamage = false;
				PlayerAgent playerAgent = sourceAgent.TryCast<PlayerAgent>();
				if (playerAgent != null && playerAgent.Owner.IsBot)
				{
					noDamage = true;
				}
				if (!ConfigurationPluginManager.BetterBotsHumanFF)
				{
					noDamage = true;
                }
				// noDamage can be set by the config alone, so this also requires the shooter to be
				// a player; bullets from non-player agents always fall through and deal normal
				// damage.
				if (playerAgent != null && noDamage)
				{
					Agent agent = __instance.GetBaseAgent();
					// Only player targets are protected; bullets from players into any other agent
					// still apply.
					if (agent != null && agent.TryCast<PlayerAgent>() != null)
					{
						//The shooter is a bot or human friendly fire is off, so players take no damage
						return false;
					}
				}
			}
			return true;
		}
	}
}
