/*
 * Plugin entry point. Awake binds the config entries, then patches each class that carries a
 * HarmonyPatch attribute one at a time, so a failing patch is logged without stopping the others.
 * Start initialises art, registers cards and character select, and adds the game-mode hooks;
 * Update drives the art and debug ticks every frame. The hooks reset or update IsaacPlayerState at
 * game, battle and point boundaries, switch CharacterSelect.Active on and off, and pause briefly
 * after a pick that caused a transformation.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnboundLib;
using UnboundLib.GameModes;
using RepentanceCards.Core;

namespace RepentanceCards
{
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("pykess.rounds.plugins.moddingutils", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.willuwontu.rounds.simulationChamber", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class RepentancePlugin : BaseUnityPlugin
    {
        public const string ModId = "com.repentancecards.rounds.isaac";
        public const string ModName = "Repentance Cards";
        public const string Version = "1.0.0";
        public const string ModInitials = "ISAAC";

        /// <summary>
        /// Assigned in Awake so other classes can reach the plugin instance and its logger.
        /// </summary>
        internal static RepentancePlugin Instance;
        internal static ManualLogSource Log;

        /// <summary>
        /// Static entries bound in Awake; they are null before Awake runs.
        /// </summary>
        internal static ConfigEntry<bool> UseIsaacSprites;
        internal static ConfigEntry<bool> AutoExtractIsaacSprites;
        internal static ConfigEntry<string> IsaacInstallPath;
        internal static ConfigEntry<bool> AnnounceTransformations;
        internal static ConfigEntry<bool> CharacterSelectEnabled;
        internal static ConfigEntry<bool> ShowCharacterHeads;
        internal static ConfigEntry<bool> DebugKeys;
        internal static ConfigEntry<float> ArtScale;
        internal static ConfigEntry<float> ArtOffsetY;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            UseIsaacSprites = Config.Bind("Art", "UseIsaacSprites", true,
                "Use the item sprites from your own copy of The Binding of Isaac (if installed) as card art. Nothing is copied into the mod itself.");
            AutoExtractIsaacSprites = Config.Bind("Art", "AutoExtractIsaacSprites", true,
                "If Isaac is installed but its item sprites are still packed, run Isaac's own ResourceExtractor once (in the background) to unpack them.");
            IsaacInstallPath = Config.Bind("Art", "IsaacInstallPath", "",
                "Optional: full path to your 'The Binding of Isaac Rebirth' folder if it isn't found automatically.");
            CharacterSelectEnabled = Config.Bind("Gameplay", "CharacterSelect", true,
                "The first pick of each game is a choice of Isaac characters. Everyone in the lobby should use the same setting.");
            ShowCharacterHeads = Config.Bind("Art", "ShowCharacterHeads", true,
                "Show your Isaac character's head on your player (needs The Binding of Isaac installed on this PC).");
            DebugKeys = Config.Bind("Debug", "TestKeys", false,
                "Offline test hotkeys: F5 give character, F6 give item, F7 shoot, F8 block, F9 log cards, F10 battle refresh, F11 reload config.");
            ArtScale = Config.Bind("Art", "ArtSize", 0.64f,
                "Size of the item art relative to the card's art window.");
            ArtOffsetY = Config.Bind("Art", "ArtOffsetY", 0f,
                "Moves the item art up (+) or down (-), as a fraction of the art window's height.");
            AnnounceTransformations = Config.Bind("Gameplay", "AnnounceTransformations", true,
                "Show a big on-screen banner when someone completes a transformation.");

            Harmony harmony = new Harmony(ModId);
            foreach (var type in typeof(RepentancePlugin).Assembly.GetTypes())
            {
                // Only attributes declared on the class itself count, because inherit is false.
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                try
                {
                    harmony.CreateClassProcessor(type).Patch();
                }
                catch (Exception e)
                {
                    Log.LogError($"Harmony patch {type.Name} failed: {e.Message}");
                }
            }
        }

        private void Start()
        {
            // An art failure is logged and startup continues. CardRegistry.RegisterAll below has
            // no try, so an exception there ends Start before the hooks are added.
            try { ArtManager.Init(); }
            catch (Exception e) { Log.LogError("Art init failed: " + e); }

            CardRegistry.RegisterAll();
            try { CharacterSelect.Register(); }
            catch (Exception e) { Log.LogError("Character select registration failed: " + e); }

            // Each hook is a coroutine the game mode waits on. All of them finish at once, except
            // OnPickEnd after a transformation.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, OnBattleStart);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, OnPointEnd);
            GameModeManager.AddHook(GameModeHooks.HookPickEnd, OnPickEnd);

            // Runs three seconds later, scheduled on this component.
            ExtensionMethods.ExecuteAfterSeconds(this, 3f, delegate
            {
                try { VanillaEffects.LogVanillaCards(); } catch (Exception e) { Log.LogWarning(e.ToString()); }
            });
        }

        private void Update()
        {
            try { ArtManager.Tick(); }
            catch (Exception e) { Log.LogError(e.ToString()); }
            // Unlike ArtManager.Tick, this call has no try block here.
            DebugTools.Tick();
        }

        private System.Collections.IEnumerator OnGameStart(IGameModeHandler gm)
        {
            try
            {
                // Pending vanilla effects are resolved first, then player state is reset, and
                // finally character select is armed from config for the first pick.
                VanillaEffects.ResolvePending();
                IsaacPlayerState.ResetAllForNewGame();
                CharacterSelect.Active = CharacterSelectEnabled.Value;
            }
            catch (Exception e) { Log.LogError(e.ToString()); }
            yield break;
        }

        private System.Collections.IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            // Battle start always turns character select off, even if no pick ended it.
            CharacterSelect.Active = false;
            try { IsaacPlayerState.OnBattleStartAll(); }
            catch (Exception e) { Log.LogError(e.ToString()); }
            yield break;
        }

        private System.Collections.IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            try { IsaacPlayerState.OnPointEndAll(); }
            catch (Exception e) { Log.LogError(e.ToString()); }
            yield break;
        }

        private System.Collections.IEnumerator OnPickEnd(IGameModeHandler gm)
        {
            // Character select lasts only until the first pick phase ends.
            CharacterSelect.Active = false;
            bool transformed = false;
            // If the check throws, it counts as no transformation, so there is no delay.
            try { transformed = Transformations.CheckAllPlayers(); }
            catch (Exception e) { Log.LogError(e.ToString()); }
            if (transformed)
            {
                // The wait uses real time, so time scaling doesn't shorten or stretch it.
                yield return new UnityEngine.WaitForSecondsRealtime(0.75f);
            }
        }
    }
}
