// Stand-in for UnboundLib, the modding library the plug-in builds on: extension helpers, CustomCard (how a
// modded card is built, put in the card pool and told it was added to a player) and the game-mode hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnboundLib
{
    public static class ExtensionMethods
    {
        public static void ExecuteAfterSeconds(this MonoBehaviour behaviour, float seconds, Action action)
            => behaviour.StartCoroutine(After(seconds, action));

        private static IEnumerator After(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var c = gameObject.GetComponent<T>();
            return c != null ? c : gameObject.AddComponent<T>();
        }
    }
}

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        /// <summary>The mod initials shown under the card, from GetModName.</summary>
        public string ModInitials { get; private set; }

        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        protected abstract GameObject GetCardArt();
        protected virtual string GetModName() => "";

        /// <summary>Called once when the card is built, with its template gun, stats and block.</summary>
        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }

        /// <summary>The add-card call: made when the card is added to a player.</summary>
        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats);

        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        /// <summary>Makes the card object with template values, fills its CardInfo, sets it up and puts it in the card pool.</summary>
        public static void BuildCard<T>(Action<CardInfo> callback) where T : CustomCard
        {
            var go = new GameObject("__" + typeof(T).Name);
            go.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(go);
            var info = go.AddComponent<CardInfo>();
            var gun = go.AddComponent<Gun>();
            var cardStats = go.AddComponent<ApplyCardStats>();
            var stats = go.AddComponent<CharacterStatModifiers>();
            var block = go.AddComponent<Block>();
            var card = go.AddComponent<T>();
            info.cardName = card.GetTitle();
            info.cardDestription = card.GetDescription();
            info.rarity = card.GetRarity();
            info.cardStats = card.GetStats();
            info.colorTheme = card.GetTheme();
            info.cardArt = card.GetCardArt();
            card.ModInitials = card.GetModName();
            card.SetupCard(info, gun, cardStats, stats, block);
            CardChoice.instance.cards.Add(info);
            ModdingUtils.Utils.Cards.all.Add(info);
            callback?.Invoke(info);
        }
    }
}

namespace UnboundLib.GameModes
{
    public interface IGameModeHandler
    {
    }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookPickStart = "PickStart";
        public const string HookPickEnd = "PickEnd";
        public const string HookBattleStart = "BattleStart";
        public const string HookPointEnd = "PointEnd";
        public const string HookRoundEnd = "RoundEnd";
        public const string HookGameEnd = "GameEnd";
    }

    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>(StringComparer.OrdinalIgnoreCase);

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!hooks.TryGetValue(key, out var list)) hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        /// <summary>Runs the hooks added under the key one after another, each as a coroutine to its end.</summary>
        public static IEnumerator TriggerHook(string key)
        {
            if (!hooks.TryGetValue(key, out var list)) yield break;
            foreach (var action in list.ToArray())
                yield return action(null);
        }
    }
}
