// Stand-in for the game's own assembly: its players (gun, block, health, stats), cards, card pool and
// screen text, with the members the plug-in uses and what the example host needs to play them. What the
// game shows is printed: "[shot] …" for each projectile, "[damage] …" for each hit, "[screen] …" for
// screen text, "[card] …" for each card a player gets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;
}

public class CharacterInput
{
    public Vector3 aimDirection = Vector3.right;
}

public class CharacterData : MonoBehaviour
{
    public Player player;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public bool isPlaying;
    public PhotonView view;
    public WeaponHandler weaponHandler;
    public Block block;
    public HealthHandler healthHandler;
    public CharacterStatModifiers stats;
    public Collider2D mainCol;
    public CharacterInput input = new CharacterInput();
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class GunAmmo : MonoBehaviour
{
}

public class Gravity : MonoBehaviour
{
}

public class ObjectsToSpawn
{
    public enum Direction { forward, normal, identity }
    public enum SpawnOn { all, player, notPlayer }

    public GameObject effect;
    public Direction direction;
    public SpawnOn spawnOn;
    public bool spawnAsChild;
    public int numberOfSpawns = 1;
    public float normalOffset;
    public bool stickToBigTargets;
    public bool stickToAllTargets;
    public bool zeroZ;
    public GameObject AddToProjectile;
    public bool removeScriptsFromProjectileObject;
    public bool scaleStacks;
    public float scaleStackM = 0.7f;
    public float scaleFromDamage;
    public int stacks;
}

/// <summary>A card's template gun holds neutral values: multipliers 1, counts and flat values 0.</summary>
public class Gun : MonoBehaviour
{
    /// <summary>Damage of a projectile from a gun with damage 1.</summary>
    public const float BaseDamage = 55f;
    public const float BaseSpeed = 15f;

    public Player player;
    public float damage = 1f;
    public float attackSpeed = 1f;
    public float projectileSpeed = 1f;
    public float reloadTime = 1f;
    public float knockback = 1f;
    public float gravity = 1f;
    public float multiplySpread = 1f;
    public float damageAfterDistanceMultiplier = 1f;
    public float size;
    public float spread;
    public float evenSpread;
    public float timeBetweenBullets;
    public float cos;
    public float slow;
    public float percentageDamage;
    public int ammo;
    public int reflects;
    public int numberOfProjectiles;
    public int bursts;
    public bool ignoreWalls;
    public Color projectileColor = Color.clear;
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    public Action<GameObject> ShootPojectileAction;

    /// <summary>
    /// Only damageM is used and the gun always fires and returns true; the game's gun first checks
    /// its attack-speed delay and ammo.
    /// </summary>
    public bool Attack(float charge, bool forceAttack = false, float damageM = 1f, float recoilMultiplier = 1f, bool useAmmo = true)
    {
        Fire(player.playerID, transform.position, player.data.input.aimDirection, damageM, ShootPojectileAction, "");
        return true;
    }

    /// <summary>Spawns numberOfProjectiles projectiles (at least one) per burst, fanned out by spread.</summary>
    protected void Fire(int playerID, Vector3 position, Vector3 direction, float damageM, Action<GameObject> action, string kind)
    {
        int count = Mathf.Max(1, numberOfProjectiles);
        for (int burst = 0; burst < Mathf.Max(1, bursts); burst++)
            for (int i = 0; i < count; i++)
            {
                float angle = (i - (count - 1) / 2f) * spread * multiplySpread * 60f;
                Vector3 dir = Quaternion.Euler(0f, 0f, angle) * direction.normalized;
                var bullet = new GameObject("Bullet");
                bullet.transform.position = position;
                var hit = bullet.AddComponent<ProjectileHit>();
                hit.damage = BaseDamage * damage * damageM;
                hit.objectsToSpawn = objectsToSpawn.ToArray();
                bullet.AddComponent<MoveTransform>().velocity = dir * BaseSpeed * projectileSpeed;
                action?.Invoke(bullet);
                string effects = string.Join(", ", hit.objectsToSpawn.Select(o => o.effect != null ? o.effect.name : "?"));
                string parts = string.Join(", ", bullet.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "[shot] player {0}{1} damage {2:0.##} from {3} toward {4} effects [{5}] components [{6}]",
                    playerID, kind, hit.damage, (Vector2)position, (Vector2)dir, effects, parts));
            }
    }
}

/// <summary>A projectile: its damage and effects.</summary>
public class ProjectileHit : MonoBehaviour
{
    public float damage;
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
}

/// <summary>Moves a projectile in a straight line; it is gone after its lifetime.</summary>
public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
    public float lifetime = 2f;

    private void Update()
    {
        transform.position += velocity * Time.deltaTime;
        lifetime -= Time.deltaTime;
        if (lifetime <= 0f) Destroy(gameObject);
    }
}

public class BlockTrigger
{
    public enum BlockTriggerType { Default, ShieldCharge, Echo, Empower }
}

public class Block : MonoBehaviour
{
    public const float BlockSeconds = 0.3f;

    public float healing;
    public float cdMultiplier = 1f;
    public Action<BlockTrigger.BlockTriggerType> BlockAction;
    private float blockingUntil = -1f;

    /// <summary>
    /// Every call blocks in this stub, with no cooldown; the game's block does nothing while its
    /// cooldown runs.
    /// </summary>
    public void TryBlock()
    {
        blockingUntil = Time.time + BlockSeconds;
        var data = GetComponent<CharacterData>();
        if (data != null && healing > 0f) data.health = Mathf.Min(data.maxHealth, data.health + healing);
        BlockAction?.Invoke(BlockTrigger.BlockTriggerType.Default);
    }

    public bool IsBlocking() => Time.time < blockingUntil;
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f;
    public float movementSpeed = 1f;
    public float gravity = 1f;
    public float sizeMultiplier = 1f;
    public float lifeSteal;
    public float regen;
    public int numberOfJumps;
    public int respawns;
    public Action<Vector2, bool> WasDealtDamageAction;
    public Action<Vector2, bool> DealtDamageAction;
}

public class HealthHandler : MonoBehaviour
{
    private bool reached;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(Vector2 damage, Vector2 position, Color dmgColor, GameObject damagingWeapon = null,
        Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        reached = true;
        var data = GetComponent<CharacterData>();
        int id = data.player.playerID;
        if (data.dead) return;
        if (!ignoreBlock && data.block.IsBlocking())
        {
            Console.WriteLine($"[damage] player {id}: hit blocked");
            return;
        }
        float amount = damage.magnitude;
        data.health = Mathf.Max(0f, data.health - amount);
        bool selfDamage = damagingPlayer == data.player;
        data.stats.WasDealtDamageAction?.Invoke(damage, selfDamage);
        if (damagingPlayer != null) damagingPlayer.data.stats.DealtDamageAction?.Invoke(damage, selfDamage);
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[damage] player {0} took {1:0.##} from player {2}, health {3:0.##}/{4:0.##}",
            id, amount, damagingPlayer != null ? damagingPlayer.playerID.ToString() : "none", data.health, data.maxHealth));
        if (data.health <= 0f && lethal)
        {
            data.dead = true;
            Console.WriteLine($"[damage] player {id} died");
        }
    }

    /// <summary>Goes through TakeDamage; says so when a patch skipped it.</summary>
    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        reached = false;
        TakeDamage(damage, position, Color.white, damagingWeapon, damagingPlayer, lethal);
        if (!reached) Console.WriteLine($"[damage] player {GetComponent<Player>().playerID}: hit absorbed");
    }
}

/// <summary>Applies a card's template (its Gun, CharacterStatModifiers and Block) to a player.</summary>
public class ApplyCardStats : MonoBehaviour
{
    public void ApplyTo(Player player)
    {
        var data = player.data;
        var g = GetComponent<Gun>();
        if (g != null)
        {
            var pg = data.weaponHandler.gun;
            pg.damage *= g.damage;
            pg.attackSpeed *= g.attackSpeed;
            pg.projectileSpeed *= g.projectileSpeed;
            pg.reloadTime *= g.reloadTime;
            pg.knockback *= g.knockback;
            pg.gravity *= g.gravity;
            pg.multiplySpread *= g.multiplySpread;
            pg.damageAfterDistanceMultiplier *= g.damageAfterDistanceMultiplier;
            pg.size += g.size;
            pg.spread += g.spread;
            pg.evenSpread += g.evenSpread;
            pg.timeBetweenBullets += g.timeBetweenBullets;
            pg.cos += g.cos;
            pg.slow += g.slow;
            pg.percentageDamage += g.percentageDamage;
            pg.ammo += g.ammo;
            pg.reflects += g.reflects;
            pg.numberOfProjectiles += g.numberOfProjectiles;
            pg.bursts += g.bursts;
            pg.ignoreWalls |= g.ignoreWalls;
            if (g.projectileColor.a > 0f) pg.projectileColor = g.projectileColor;
            pg.objectsToSpawn = pg.objectsToSpawn.Concat(g.objectsToSpawn).ToArray();
        }
        var s = GetComponent<CharacterStatModifiers>();
        if (s != null)
        {
            var ps = data.stats;
            ps.movementSpeed *= s.movementSpeed;
            ps.gravity *= s.gravity;
            ps.sizeMultiplier *= s.sizeMultiplier;
            ps.lifeSteal += s.lifeSteal;
            ps.regen += s.regen;
            ps.numberOfJumps += s.numberOfJumps;
            ps.respawns += s.respawns;
            data.maxHealth *= s.health;
            data.health *= s.health;
        }
        var b = GetComponent<Block>();
        if (b != null)
        {
            data.block.healing += b.healing;
            data.block.cdMultiplier *= b.cdMultiplier;
        }
    }
}

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }

    public string cardName = "";
    public string cardDestription = "";
    public Rarity rarity;
    public CardInfoStat[] cardStats = new CardInfoStat[0];
    public CardThemeColor.CardThemeColorType colorTheme;
    public GameObject cardArt;
}

public class CardInfoStat
{
    public bool positive;
    public string stat;
    public string amount;
}

public class CardThemeColor
{
    public enum CardThemeColorType
    {
        DestructiveRed, FirepowerYellow, DefensiveBlue, TechWhite, EvilPurple, PoisonGreen, NatureBrown, ColdBlue, MagicPink
    }
}

public class PlayerManager
{
    public static PlayerManager instance = new PlayerManager();
    public List<Player> players = new List<Player>();

    /// <summary>Makes a player as the game does: one object holding the player's parts, its gun on a child.</summary>
    public Player AddPlayer(Vector3 position)
    {
        int id = players.Count;
        var go = new GameObject("Player " + id);
        go.transform.position = position;
        var player = go.AddComponent<Player>();
        var data = go.AddComponent<CharacterData>();
        player.playerID = id;
        player.teamID = id;
        player.data = data;
        data.player = player;
        data.view = go.AddComponent<PhotonView>();
        data.mainCol = go.AddComponent<Collider2D>();
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.block = go.AddComponent<Block>();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        data.stats.numberOfJumps = 1;
        go.AddComponent<Gravity>();
        go.AddComponent<SpriteRenderer>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        var gunObject = new GameObject("Gun");
        gunObject.transform.SetParent(go.transform, false);
        var gun = gunObject.AddComponent<Gun>();
        gunObject.AddComponent<GunAmmo>();
        gun.player = player;
        gun.numberOfProjectiles = 1;
        gun.ammo = 3;
        data.weaponHandler.gun = gun;
        players.Add(player);
        return player;
    }
}

public class CardChoice
{
    public static CardChoice instance = new CardChoice();
    public List<CardInfo> cards = new List<CardInfo>();

    /// <summary>The cards the draw may offer the player now.</summary>
    public IEnumerable<CardInfo> Offers(Player player)
        => cards.Where(c => c != null && ModdingUtils.Utils.Cards.instance.PlayerIsAllowedCard(player, c));
}

public class UIHandler
{
    public static UIHandler instance = new UIHandler();

    public void DisplayScreenText(Color color, string text, float speed) => Console.WriteLine("[screen] " + text);
}

public class PlayerSkin
{
    public Color color;
}

public static class PlayerSkinBank
{
    private static readonly Color[] colors = { new Color(1f, 0.5f, 0f), new Color(0.2f, 0.5f, 1f), new Color(1f, 0.2f, 0.2f), new Color(0.3f, 0.9f, 0.3f) };

    public static PlayerSkin GetPlayerSkinColors(int playerID) => new PlayerSkin { color = colors[playerID % colors.Length] };
}

public static class TimeHandler
{
    public static float deltaTime => Time.deltaTime;
}
