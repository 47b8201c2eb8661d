// Stand-in for UnboundLib, not UnboundLib: building custom cards, game mode hooks, and RPCs run here as offline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract GameObject GetCardArt();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        public virtual bool GetEnabled() => true;
        public virtual string GetModName() => "";
        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }
        public virtual void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        /// <summary>Builds the card on a card object of its own, puts an enabled card in the draw, then calls back.</summary>
        public static void BuildCard<T>(Action<CardInfo> callback) where T : CustomCard
        {
            var go = new GameObject(typeof(T).Name) { layer = 5 };
            var info = go.AddComponent<CardInfo>();
            var card = (CustomCard)go.AddComponent(typeof(T));
            go.AddComponent<DamagableEvent>();
            go.AddComponent<Collider2D>();
            info.cardName = card.GetTitle();
            info.cardStats = card.GetStats();
            info.rarity = card.GetRarity();
            info.colorTheme = card.GetTheme();
            info.cardArt = card.GetCardArt();
            card.SetupCard(info, go.AddComponent<Gun>(), go.AddComponent<ApplyCardStats>(), go.AddComponent<CharacterStatModifiers>(), go.AddComponent<Block>());
            if (card.GetEnabled()) CardChoice.instance.cards.Add(info);
            callback?.Invoke(info);
        }
    }
}

namespace UnboundLib.GameModes
{
    public interface IGameModeHandler { }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart", HookPickStart = "PickStart";
    }

    public static class GameModeManager
    {
        private static readonly List<(string key, Func<IGameModeHandler, IEnumerator> action)> hooks = new();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action) => hooks.Add((key, action));

        /// <summary>The host's call: runs each function added under the key to its end.</summary>
        public static void RunHooks(string key)
        {
            // Each hook runs to its end at once and gets a null game mode handler, unlike
            // UnboundLib, which hands hooks the running handler.
            foreach (var hook in hooks.Where(h => h.key == key).ToList())
                for (var run = hook.action(null); run.MoveNext();) { }
        }
    }
}

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }

    public static class NetworkingManager
    {
        public static void RPC(Type targetType, string methodName, params object[] data) =>
            targetType.GetMethods().Single(m => m.Name == methodName && m.IsDefined(typeof(UnboundRPC), false)).Invoke(null, data);
    }
}
