// Stand-in for the game itself (global namespace), not the game: players with their stats, jumps,
// gravity, blocks and deaths, the cards, and the card choice that offers and gives them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID, teamID;
    public CharacterData data;
}

public class GeneralInput
{
    public bool jumpWasPressed, jumpIsPressed;
}

public class CharacterData : MonoBehaviour
{
    public List<CardInfo> currentCards = new();
    public bool dead, isGrounded, isWallGrab;
    public int currentJumps = 1;
    public float sinceJump = 1f, sinceWallGrab = 1f, health = 100f, maxHealth = 100f;
    public Vector2 wallNormal;
    public PlayerVelocity playerVel;
    public CharacterStatModifiers stats;
    public GeneralInput input = new GeneralInput();
}

public class PlayerVelocity : MonoBehaviour
{
    public Vector2 velocity;
    public float mass = 1f;

    public void AddForce(Vector2 force, ForceMode2D mode) =>
        velocity = velocity + force * ((mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f) / mass);
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float movementSpeed = 1f, health = 1f, jump = 1f, slow;
    public float GetSlow() => slow;
}

public class Gun : MonoBehaviour
{
    public float damage = 1f;
}

public class GunAmmo : MonoBehaviour { }

public class ApplyCardStats : MonoBehaviour
{
    /// <summary>Gives the player this card and multiplies its stats in; undo takes a copy back out.</summary>
    internal void Pick(Player player, bool undo = false)
    {
        float By(float m) => undo ? 1f / m : m;
        var stats = GetComponent<CharacterStatModifiers>();
        player.GetComponent<Gun>().damage *= By(GetComponent<Gun>().damage);
        player.data.stats.health *= By(stats.health);
        player.data.stats.movementSpeed *= By(stats.movementSpeed);
        if (undo) player.data.currentCards.Remove(player.data.currentCards.First(c => c.name == name));
        else player.data.currentCards.Add(GetComponent<CardInfo>());
    }
}

public class Block : MonoBehaviour
{
    public int blocks;
    /// <summary>
    /// Every call counts as a block here, with no cooldown or other check, unlike the game's
    /// TryBlock, which blocks only once its cooldown has run out.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryBlock() => blocks++;
}

public class HealthHandler : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Die(Vector2 deathDirection) => GetComponent<CharacterData>().dead = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Revive(bool isFullRevive = true)
    {
        var data = GetComponent<CharacterData>();
        data.dead = false;
        if (isFullRevive) data.health = data.maxHealth;
    }
}

public class Gravity : MonoBehaviour
{
    public CharacterData data;
    public PlayerVelocity rig;
    public float gravityForce = 30f, exponent = 2f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate() => rig.AddForce(Vector2.down * gravityForce * rig.mass, ForceMode2D.Force);
}

public class PlayerJump : MonoBehaviour
{
    public CharacterData data;
    public CharacterStatModifiers stats;
    public float upForce = 1000f;
    public Action JumpAction;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump(bool forceJump = false, float multiplier = 1f)
    {
        if (data.currentJumps <= 0) return;
        data.currentJumps--;
        data.sinceJump = 0f;
        JumpAction?.Invoke();
        data.playerVel.AddForce(Vector2.up * multiplier * 0.01f * data.stats.jump * data.playerVel.mass * upForce, ForceMode2D.Impulse);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (data.input.jumpWasPressed) Jump();
    }
}

public class CollisionChecker : MonoBehaviour
{
    public Action<Collision2D> collisionAction;
}

public class LegRaycasters : MonoBehaviour
{
    public LayerMask mask = 1;
}

public class DamagableEvent : MonoBehaviour { }

public static class TimeHandler
{
    public static float deltaTime = 0.02f, timeScale = 1f;
}

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }
    public string cardName;
    public bool allowMultiple = true;
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public CardInfoStat[] cardStats;
    public GameObject cardArt;
    public CardInfo sourceCard;
}

public class CardInfoStat
{
    public enum SimpleAmount { notAssigned }
    public string stat, amount;
    public bool positive;
    public SimpleAmount simepleAmount;
}

public class CardThemeColor
{
    public enum CardThemeColorType { MagicPink, ColdBlue, DefensiveBlue }
}

public enum PickerType { Team, Player }

public class PlayerManager
{
    public static readonly PlayerManager instance = new PlayerManager();
    public readonly List<Player> players = new();
    public Player GetPlayerWithID(int playerID) => players.FirstOrDefault(p => p.playerID == playerID);
    public Player[] GetPlayersInTeam(int teamID) => players.Where(p => p.teamID == teamID).ToArray();
}

public class CardChoice
{
    public static readonly CardChoice instance = new CardChoice();
    /// <summary>The draw: the game's own five cards, and the mods' enabled ones.</summary>
    public readonly List<CardInfo> cards = new();
    public int pickrID;
    public PickerType pickerType = PickerType.Player;
    public Transform[] children = Enumerable.Range(0, 5).Select(i => new GameObject("Slot " + i).transform).ToArray();
    public List<GameObject> spawnedCards = new();

    private CardChoice()
    {
        for (int i = 1; i <= 5; i++)
        {
            var go = new GameObject("Card " + i);
            var info = go.AddComponent<CardInfo>();
            info.cardName = go.name;
            go.AddComponent<Gun>();
            go.AddComponent<CharacterStatModifiers>();
            go.AddComponent<ApplyCardStats>();
            cards.Add(info);
        }
    }

    /// <summary>A random card the picker may take that the offer does not hold yet; null when none is left.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject SpawnUniqueCard(Vector3 pos, Quaternion rot)
    {
        var picker = PlayerManager.instance.GetPlayerWithID(pickrID);
        var ok = cards.Where(c => ModdingUtils.Utils.Cards.instance.validators.All(v => v(picker, c))
            && (c.allowMultiple || !picker.data.currentCards.Any(h => h.name == c.name))
            && !spawnedCards.Any(g => g.GetComponent<CardInfo>().sourceCard.name == c.name)).ToList();
        if (ok.Count == 0) return null;
        var card = ok[UnityEngine.Random.Range(0, ok.Count)];
        var go = Spawn(card.gameObject, pos, rot);
        go.GetComponent<CardInfo>().sourceCard = card;
        return go;
    }

    public GameObject Spawn(GameObject card, Vector3 pos, Quaternion rot)
    {
        var go = UnityEngine.Object.Instantiate(card);
        go.transform.position = pos;
        go.AddComponent<PhotonView>();
        return go;
    }

    /// <summary>Gives the picked card's source card to the picker and clears the offer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoEndPick(int targetCardID, int pickId)
    {
        var card = PhotonNetwork.GetPhotonView(targetCardID).GetComponent<CardInfo>().sourceCard;
        card.GetComponent<ApplyCardStats>().Pick(PlayerManager.instance.GetPlayerWithID(pickId));
        foreach (var go in spawnedCards) PhotonNetwork.Destroy(go);
        spawnedCards.Clear();
    }
}
