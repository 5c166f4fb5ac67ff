/*
 * Keeps one component per player that counts the player's cards by title and applies card effects
 * from those counts. Every public entry point calls EnsureInit first, so the component lookups and
 * registration in All happen whichever runs first. Hook subscribes to the gun, block and damage
 * events: fired shots get a damage multiplier and an optional aura, blocks fire a tear ring and
 * flies, and damage taken builds stacks. Update retries hooking, counts down the Belial timer and
 * refreshes the mantle, familiar and head visuals. The static checkpoint methods reset per-round
 * state on every registered instance, and EnsureGuns must run before any simulated shot can fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using SimulationChamber;
using RepentanceCards.Effects;
using RepentanceCards.Cards;

namespace RepentanceCards.Core
{
    /// <summary>
    /// One per player. Caches the player's Isaac card inventory and runs the
    /// per-frame effects (Bloody Lust, Whore of Babylon, Adrenaline, Belial,
    /// shot modifications, Godhead trails, item-trigger weapons).
    /// </summary>
    public class IsaacPlayerState : MonoBehaviour
    {
        /// <summary>
        /// Registry of live instances. EnsureInit adds to it and OnDestroy removes from it, and the
        /// static loops walk a ToArray copy so that a removal during the loop cannot break
        /// enumeration.
        /// </summary>
        public static readonly List<IsaacPlayerState> All = new List<IsaacPlayerState>();

        public Player player;
        public CharacterData data;

        private Gun gun;
        private Block block;
        private CharacterStatModifiers stats;
        private bool hooked;

        // ---------- owned-card cache ----------

        private readonly Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The cache is rebuilt when dirty is set or when the card list length differs from
        /// lastCardCount. A change that keeps the length the same is only picked up after
        /// MarkDirty.
        /// </summary>
        private bool dirty = true;
        private int lastCardCount = -1;

        /// <summary>
        /// Set to the Holy Mantle count at each battle start and to zero for a new game. The mantle
        /// visual is shown while this is above zero.
        /// </summary>
        public int MantleCharges;

        /// <summary>
        /// Rises by one for each hit taken from another source, capped at 6 per Bloody Lust copy,
        /// and is zeroed at battle start and point end.
        /// </summary>
        private int bloodyLustStacks;
        /// <summary>
        /// Seconds of Book of Belial bonus left. A block sets it to 3, and Update counts it down.
        /// </summary>
        private float belialTimer;
        /// <summary>
        /// Time of the last on-hit Guppy fly, used to allow at most one fly every 0.35 seconds.
        /// </summary>
        private float lastFlyTime;
        /// <summary>
        /// Seconds until Brother Bobby may shoot again. Battle start sets it to 1.5 so the first
        /// shot is delayed.
        /// </summary>
        private float bobbyCooldown;

        // ---------- item-trigger weapon guns (Simulation Chamber) ----------

        private SimulatedGun burstGun;  // ring of tears
        private SimulatedGun flyGun;    // Guppy's flies
        private SimulatedGun bobbyGun;  // Brother Bobby's pea shooting

        // ---------- visuals ----------

        private MantleVisual mantleVisual;
        private FamiliarVisual bobby;
        private CharacterHeadVisual head;
        private float headCheckTimer;

        /// <summary>
        /// Only the client that owns the Photon view, or any client when offline, passes this
        /// check, so simulated shots are spawned once rather than on every client.
        /// </summary>
        private bool IsMine => data != null && data.view != null && (data.view.IsMine || PhotonNetwork.OfflineMode);

        private bool initialized;

        /// <summary>
        /// The initialized flag makes this run once, so the Contains check below is a second guard
        /// against adding the same instance twice.
        /// </summary>
        private void EnsureInit()
        {
            if (initialized) return;
            initialized = true;

            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            block = GetComponent<Block>();
            stats = GetComponent<CharacterStatModifiers>();

            if (!All.Contains(this))
                All.Add(this);
        }

        private void Awake()
        {
            EnsureInit();
        }

        private void Start()
        {
            EnsureInit();
            Hook();
        }

        /// <summary>
        /// hooked is only set after all four subscriptions succeed. If a lookup throws, for example
        /// because weaponHandler is not ready yet, Update calls Hook again on later frames.
        /// </summary>
        private void Hook()
        {
            EnsureInit();
            if (hooked) return;

            try
            {
                gun = data.weaponHandler.gun;
                gun.ShootPojectileAction += OnShootProjectile;
                block.BlockAction += OnBlock;
                stats.WasDealtDamageAction += OnWasDealtDamage;
                stats.DealtDamageAction += OnDealtDamage;
                hooked = true;
            }
            catch (Exception e)
            {
                RepentancePlugin.Log.LogError("IsaacPlayerState hook failed: " + e);
            }
        }

        /// <summary>
        /// Unsubscribes only if Hook succeeded. The null checks cover components already destroyed
        /// with the object, and the visual and guns are separate objects, so they are destroyed
        /// explicitly.
        /// </summary>
        private void OnDestroy()
        {
            All.Remove(this);
            try
            {
                if (hooked)
                {
                    if (gun != null) gun.ShootPojectileAction -= OnShootProjectile;
                    if (block != null) block.BlockAction -= OnBlock;
                    if (stats != null)
                    {
                        stats.WasDealtDamageAction -= OnWasDealtDamage;
                        stats.DealtDamageAction -= OnDealtDamage;
                    }
                }
            }
            catch { }
            if (bobby != null) UnityEngine.Object.Destroy(bobby.gameObject);
            DestroyGuns();
        }

        /// <summary>
        /// Nulls the fields after destroying the objects, so EnsureGuns treats them as missing and
        /// builds new ones.
        /// </summary>
        private void DestroyGuns()
        {
            foreach (var g in new[] { burstGun, flyGun, bobbyGun })
                if (g != null) UnityEngine.Object.Destroy(g.gameObject);
            burstGun = null;
            flyGun = null;
            bobbyGun = null;
        }

        public void MarkDirty()
        {
            EnsureInit();
            dirty = true;
        }

        public int Count(string title)
        {
            EnsureInit();
            EnsureCounts();
            return counts.TryGetValue(title, out var c) ? c : 0;
        }

        public bool Has(string title) => Count(title) > 0;

        public int DistinctOwned(IEnumerable<string> titles)
        {
            EnsureInit();
            EnsureCounts();
            return titles.Count(t => counts.ContainsKey(t));
        }

        /// <summary>
        /// Counts copies of each title. For example, cards Godhead, Godhead, Rosary give Godhead=2
        /// and Rosary=1, and the case-insensitive comparer lets "godhead" match too. Null cards are
        /// skipped, and a null name is counted under the empty string.
        /// </summary>
        private void EnsureCounts()
        {
            // If data or the card list is missing, the old counts stay and dirty is left
            // unchanged, so the next call with a list present rebuilds.
            if (data == null || data.currentCards == null) return;
            if (!dirty && data.currentCards.Count == lastCardCount) return;
            counts.Clear();
            foreach (var card in data.currentCards)
            {
                if (card == null) continue;
                string title = card.cardName ?? "";
                counts[title] = counts.TryGetValue(title, out int c) ? c + 1 : 1;
            }
            lastCardCount = data.currentCards.Count;
            dirty = false;
        }

        // ---------- checkpoints ----------

        public static void OnBattleStartAll()
        {
            foreach (var s in All.ToArray())
            {
                if (s == null) continue;
                s.dirty = true;
                s.MantleCharges = s.Count("Holy Mantle");
                s.bloodyLustStacks = 0;
                s.belialTimer = 0f;
                s.bobbyCooldown = 1.5f;
                s.AnnounceTransformation();
            }
        }

        /// <summary>
        /// Clears only the short-lived combat bonuses. Mantle charges and the Bobby cooldown carry
        /// over to the next point.
        /// </summary>
        public static void OnPointEndAll()
        {
            foreach (var s in All.ToArray())
            {
                if (s == null) continue;
                s.bloodyLustStacks = 0;
                s.belialTimer = 0f;
            }
        }

        public static void ResetAllForNewGame()
        {
            foreach (var s in All.ToArray())
            {
                if (s == null) continue;
                s.MantleCharges = 0;
                s.bloodyLustStacks = 0;
                s.belialTimer = 0f;
                s.dirty = true;
                // The simulated guns are destroyed here and EnsureGuns creates fresh ones.
                s.DestroyGuns();
            }
        }

        /// <summary>
        /// Banner text held until the next OnBattleStartAll. A later QueueAnnouncement call before
        /// then replaces it.
        /// </summary>
        private string pendingAnnouncement;

        /// <summary>
        /// Shows the transformation banner once a round begins – never during
        /// card-selection animations between rounds.
        /// </summary>
        public void QueueAnnouncement(string text)
        {
            pendingAnnouncement = text;
        }

        /// <summary>
        /// The pending text is cleared before the setting is checked, so a banner is dropped rather
        /// than kept for later when announcements are off. Exceptions from the skin or UI lookup
        /// are swallowed so the battle-start loop over all players keeps going.
        /// </summary>
        private void AnnounceTransformation()
        {
            if (string.IsNullOrEmpty(pendingAnnouncement)) return;
            string text = pendingAnnouncement;
            pendingAnnouncement = null;
            if (!RepentancePlugin.AnnounceTransformations.Value) return;
            try
            {
                Color c = PlayerSkinBank.GetPlayerSkinColors(player.playerID).color;
                UIHandler.instance.DisplayScreenText(c, text, 1f);
            }
            catch { }
        }

        // ---------- guns ----------

        public void EnsureGuns()
        {
            // Creates only the guns that are missing. Until this runs, FireRing, FireFlies and
            // UpdateBobby find null guns and do nothing.
            EnsureInit();
            if (burstGun == null) burstGun = NewSimGun("RC_BurstGun");
            if (flyGun == null) flyGun = NewSimGun("RC_FlyGun");
            if (bobbyGun == null) bobbyGun = NewSimGun("RC_BobbyGun");
        }

        private static SimulatedGun NewSimGun(string name)
        {
            var go = new GameObject(name);
            return go.AddComponent<SimulatedGun>();
        }

        private static void DebugLog(string msg)
        {
            var keys = RepentancePlugin.DebugKeys;
            if (keys != null && keys.Value) RepentancePlugin.Log.LogInfo("[debug] " + msg);
        }

        /// <summary>
        /// Copies the player's gun stats, then forces one projectile with no bursts or spread, so
        /// each SimulatedAttack call sends exactly one shot along the given direction. Callers
        /// override further fields afterwards.
        /// </summary>
        private void PrepareFrom(SimulatedGun sg)
        {
            sg.CopyGunStatsExceptActions(gun);
            sg.numberOfProjectiles = 1;
            sg.bursts = 0;
            sg.spread = 0f;
            sg.evenSpread = 0f;
            sg.timeBetweenBullets = 0f;
            sg.multiplySpread = 1f;
        }

        /// <summary>
        /// Spreads the tears evenly around the player, 0.9 units out, with a random starting angle.
        /// For example, with 10 bullets and an offset of 15, the angles are 15, 51, 87 and so on,
        /// 36 degrees apart.
        /// </summary>
        private void FireRing(int bullets, float damageM)
        {
            DebugLog($"Tammy's Head ring: {bullets} tears (mine={IsMine}, gun={burstGun != null})");
            if (!IsMine || burstGun == null) return;
            PrepareFrom(burstGun);

            Vector3 origin = transform.position;
            float offset = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < bullets; i++)
            {
                float a = (offset + i * 360f / bullets) * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                burstGun.SimulatedAttack(player.playerID, origin + dir * 0.9f, dir, 1f, damageM, null);
            }
        }

        /// <summary>
        /// Fires homing blue projectiles with no gravity, bounces or size. Speed is the gun speed
        /// capped at 1, then times 0.55: a speed of 2 gives 0.55 and a speed of 0.5 gives 0.275.
        /// </summary>
        private void FireFlies(int flies, float damageM)
        {
            DebugLog($"blue flies: {flies} (mine={IsMine}, gun={flyGun != null})");
            if (!IsMine || flyGun == null) return;
            PrepareFrom(flyGun);
            flyGun.objectsToSpawn = VanillaEffects.Get(VanillaEffects.Homing);
            flyGun.projectileColor = new Color(0.35f, 0.55f, 1f, 1f);
            flyGun.gravity = 0f;
            flyGun.projectileSpeed = Mathf.Min(gun.projectileSpeed, 1f) * 0.55f;
            flyGun.reflects = 0;
            flyGun.ignoreWalls = false;
            flyGun.size = 0f;

            Vector3 origin = transform.position + Vector3.up * 0.8f;
            Player enemy = EnemyUtil.ClosestEnemy(player, origin, false);
            for (int i = 0; i < flies; i++)
            {
                // Each fly aims at the closest enemy, or in a random direction if none is found,
                // and is then turned by up to 35 degrees either way.
                Vector3 dir = enemy != null
                    ? (enemy.transform.position - origin).normalized
                    : (Vector3)UnityEngine.Random.insideUnitCircle.normalized;
                dir = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-35f, 35f)) * dir;
                // A normalized zero vector stays zero when the enemy stands exactly at the origin,
                // so this falls back to straight up.
                if (dir == Vector3.zero) dir = Vector3.up;
                flyGun.SimulatedAttack(player.playerID, origin, dir, 1f, damageM, null);
            }
        }

        // ---------- gun hooks ----------

        private void OnShootProjectile(GameObject bullet)
        {
            try
            {
                // Bullets without ProjectileHit are left untouched. Errors are logged as warnings
                // so one bad projectile does not stop later shots.
                var hit = bullet.GetComponent<ProjectileHit>();
                if (hit == null) return;

                // Bloody Lust / Whore of Babylon / Adrenaline damage bonus.
                float dm = DamageMultiplier();
                // Multiplying is skipped when the factor is within 0.001 of 1, which leaves damage
                // unchanged when no bonus applies.
                if (Math.Abs(dm - 1f) > 0.001f) hit.damage *= dm;

                int godheadCount = Count("Godhead");
                // The component check stops a second aura if the same bullet passes through here
                // twice.
                if (godheadCount > 0 && bullet.GetComponent<GodheadAura>() == null)
                {
                    var aura = bullet.AddComponent<GodheadAura>();
                    aura.owner = player;
                    aura.stacks = godheadCount;
                }
            }
            catch (Exception e)
            {
                RepentancePlugin.Log.LogWarning("OnShootProjectile: " + e.Message);
            }
        }

        /// <summary>
        /// Each active bonus multiplies the result. Bloody Lust gives 15% per stack regardless of
        /// copies, Babylon gives 50% per copy at half health or below, Adrenaline gives
        /// missing-health fraction times copies, and Belial gives 60% per copy while its timer
        /// runs. For example, 2 stacks, 40% health, one Babylon and one Adrenaline give 1.3 × 1.5 ×
        /// 1.6 = 3.12.
        /// </summary>
        public float DamageMultiplier()
        {
            float m = 1f;

            if (Count("Bloody Lust") > 0 && bloodyLustStacks > 0)
                m *= 1f + 0.15f * bloodyLustStacks;

            // With zero max health the fraction is treated as full, which turns off Babylon and
            // makes Adrenaline add nothing.
            float hpFrac = data.maxHealth > 0 ? Mathf.Clamp01(data.health / data.maxHealth) : 1f;
            int babylon = Count("Whore of Babylon");
            if (babylon > 0 && hpFrac <= 0.5f)
                m *= 1f + 0.5f * babylon;

            int adrenaline = Count("Adrenaline");
            if (adrenaline > 0)
                m *= 1f + (1f - hpFrac) * adrenaline;

            int belial = Count("The Book of Belial");
            if (belial > 0 && belialTimer > 0f)
                m *= 1f + 0.6f * belial;

            return m;
        }

        /// <summary>
        /// A flat 1.2 at half health or below, whatever the number of Whore of Babylon copies.
        /// </summary>
        public float SpeedMultiplierBonus()
        {
            float hpFrac = data.maxHealth > 0 ? Mathf.Clamp01(data.health / data.maxHealth) : 1f;
            return Count("Whore of Babylon") > 0 && hpFrac <= 0.5f ? 1.2f : 1f;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            try
            {
                // Each block restarts the Belial timer at 3 seconds rather than adding to it.
                if (Count("The Book of Belial") > 0)
                    belialTimer = 3f;

                int bullets = Count("Tammy's Head");
                // One Tammy's Head fires 10 tears and two fire 14, each at half damage.
                if (bullets > 0) FireRing(6 + 4 * bullets, 0.5f);

                int flies = Count("Guppy's Head");
                // One Guppy's Head fires 3 flies and two fire 4.
                if (flies > 0) FireFlies(2 + flies, 0.35f);
            }
            catch (Exception e)
            {
                RepentancePlugin.Log.LogWarning("OnBlock: " + e.Message);
            }
        }

        private void OnWasDealtDamage(Vector2 damage, bool selfDamage)
        {
            if (selfDamage) return;
            int bloodyLust = Count("Bloody Lust");
            // With one copy the cap is 6 stacks, which gives a Bloody Lust factor of 1.9 in
            // DamageMultiplier.
            if (bloodyLust > 0) bloodyLustStacks = Mathf.Min(bloodyLustStacks + 1, 6 * bloodyLust);
        }

        private void OnDealtDamage(Vector2 damage, bool selfDamage)
        {
            // Self-damage and hits with a vector magnitude below 1 do not count as hits.
            if (selfDamage || damage.magnitude < 1f) return;
            try
            {
                // Guppy transformation: fly burst on hit (rate limited)
                if (Has("Guppy") && Time.time - lastFlyTime > 0.35f)
                {
                    lastFlyTime = Time.time;
                    FireFlies(1, 0.3f);
                }
            }
            catch (Exception e)
            {
                RepentancePlugin.Log.LogWarning("OnDealtDamage: " + e.Message);
            }
        }

        private void Update()
        {
            if (data == null) return;
            // Keeps trying to hook until it succeeds, because Start may have run before the gun
            // was available.
            if (!hooked) Hook();

            if (belialTimer > 0f) belialTimer -= TimeHandler.deltaTime;

            UpdateMantleVisual();
            UpdateBobby();
            UpdateCharacterHead();
        }

        /// <summary>
        /// Checks every half second of Time.deltaTime. The key combines both sheet names so the
        /// sprite is swapped only when the character changes, and an error pushes the next try back
        /// 5 seconds.
        /// </summary>
        private void UpdateCharacterHead()
        {
            headCheckTimer -= Time.deltaTime;
            if (headCheckTimer > 0f) return;
            headCheckTimer = 0.5f;
            try
            {
                var card = RepentancePlugin.ShowCharacterHeads.Value ? CharacterSelect.CharacterOf(player) : null;
                string key = card != null ? card.SkinSheet + "|" + card.CostumeSheet : null;
                Sprite sprite = card != null ? ArtManager.BuildCharacterHead(card.SkinSheet, card.CostumeSheet) : null;
                // A null sprite covers heads being turned off, no character, and a failed build.
                // In each case an existing head is hidden, not destroyed.
                if (sprite == null)
                {
                    if (head != null) head.gameObject.SetActive(false);
                    return;
                }
                if (head == null) head = CharacterHeadVisual.Create(this, sprite, key);
                else if (head.Key != key) head.Set(sprite, key);
                if (!head.gameObject.activeSelf) head.gameObject.SetActive(true);
            }
            catch (Exception e)
            {
                RepentancePlugin.Log.LogWarning("Character head: " + e.Message);
                headCheckTimer = 5f;
            }
        }

        private void UpdateMantleVisual()
        {
            bool show = MantleCharges > 0 && data.isPlaying && !data.dead;
            // The visual is created on first need and only hidden afterwards, never destroyed
            // here.
            if (show && mantleVisual == null) mantleVisual = MantleVisual.Create(this);
            if (mantleVisual != null) mantleVisual.SetVisible(show);
        }

        public void OnMantleBroken()
        {
            if (mantleVisual != null) mantleVisual.Break();
        }

        /// <summary>
        /// The familiar is visible while at least one Brother Bobby is owned. It shoots only while
        /// the player is playing, alive and active, the cooldown has run out, this client owns the
        /// player, the gun exists and a target is within 30 units.
        /// </summary>
        private void UpdateBobby()
        {
            int n = Count("Brother Bobby");
            if (n <= 0)
            {
                if (bobby != null) bobby.Enabled = false;
                return;
            }

            if (bobby == null) bobby = FamiliarVisual.Create(this, ArtManager.GetSprite(8, "bobby"));
            bobby.Enabled = true;

            if (!data.isPlaying || data.dead || !gameObject.activeInHierarchy) return;

            bobbyCooldown -= TimeHandler.deltaTime;
            // The cooldown keeps falling while no target is in range, so Bobby shoots as soon as
            // one comes within reach.
            if (bobbyCooldown > 0f || !IsMine || bobbyGun == null) return;

            Vector3 origin = bobby.transform.position;
            Player target = EnemyUtil.ClosestEnemy(player, origin, true);
            if (target == null || Vector3.Distance(origin, target.transform.position) > 30f) return;

            // The interval shrinks with copies: one copy waits 1.25 seconds, two wait 0.625.
            bobbyCooldown = 1.25f / n;
            PrepareFrom(bobbyGun);
            bobbyGun.damage = 1f;
            // Clearing the copied spawn effects keeps the player's on-hit effects off Bobby's
            // shots.
            bobbyGun.objectsToSpawn = new ObjectsToSpawn[0];
            bobbyGun.reflects = 0;
            bobbyGun.projectileColor = Color.black;
            bobbyGun.gravity = 0.5f;
            bobbyGun.projectileSpeed = 1f;
            Vector3 d = (target.transform.position - origin).normalized;
            if (d != Vector3.zero)
                bobbyGun.SimulatedAttack(player.playerID, origin, d, 1f, 0.3f, null);
        }
    }
}
