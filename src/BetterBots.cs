/*
 * Bootstraps the plugin. Load registers the injected component types with the IL2CPP class
 * injector, applies every Harmony patch in the assembly, and hooks MonoBehaviorFixed.Initialize to
 * the level factory's build-done event. OnStartGame then builds a persistent host object that
 * carries MonoBehaviorFixed and PlayerBotManagerUpdater, and initializes the configuration
 * manager. Settings holds constant tuning values that the patches read.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BetterBots.Components;
using BetterBots.Utils;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using LevelGeneration;
using UnityEngine;

namespace BetterBots
{
    [BepInPlugin(GUID, Name, Version)]
    [BepInDependency("com.sinai.unityexplorer", BepInDependency.DependencyFlags.SoftDependency)]
    public class BetterBots : BasePlugin
    {
        public static Harmony HarmonyMain;

        private const string GUID = "com.east.bb";
        private const string Name = "BetterBots";
        private const string Version = "0.2.7";

        public static class Settings
        {
            public const float ADDITIONAL_BULLET_DAMAGE = 0f;
            public const float DAMAGE_RESISTANCE_MULTIPLIER = 0f;
        }


        public override void Load()
        {
            BBLog.Message("<<<<---------Launching Better Bots------------>>>");

            //Order is importaint for registering MonoBehavior's
            ClassInjector.RegisterTypeInIl2Cpp<MonoBehaviorFixed>();
            // These types must be registered before AddComponent is called with them on a
            // GameObject, as OnStartGame and the PlayerAgent patch do.
            ClassInjector.RegisterTypeInIl2Cpp<BotRecorder>();
            ClassInjector.RegisterTypeInIl2Cpp<PlayerBotDevWheel>();
            ClassInjector.RegisterTypeInIl2Cpp<PlayerBotManagerUpdater>();


            // Applies every [HarmonyPatch] class in this assembly under this plugin's id.
            new Harmony(GUID).PatchAll();
            // The managed delegate is converted to an Il2CppSystem.Action so that it can be added
            // to the IL2CPP event.
            LG_Factory.OnFactoryBuildDone += (Il2CppSystem.Action)new System.Action(MonoBehaviorFixed.Initialize);
        }

        public static void OnStartGame()
        {
            BBLog.Message("<<<<---------OnStartGame Better Bots------------>>>");

            var hostObject = new GameObject();
            hostObject.AddComponent<MonoBehaviorFixed>();
            hostObject.AddComponent<PlayerBotManagerUpdater>();

            // Keeps the host and its components alive across scene loads.
            Object.DontDestroyOnLoad(hostObject);

            OnStarted();
        }

        static void OnStarted()
        {
            Managers.ConfigurationPluginManager.Initialized();
        }

        static void LaunchComponents()
        {
        }
    }
}
