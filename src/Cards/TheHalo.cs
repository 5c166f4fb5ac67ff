/*
 * Defines the Seraphim set item cards and the playable character cards. Each card supplies its
 * display data, writes stat values onto the gun and stats templates in ApplyTemplate, and lists
 * matching StatLines, where a value of 1.10 is shown as +10%. Cards with BorrowedEffects name keys
 * from VanillaEffects, whose projectile effects are copied from base game cards. CharacterCard
 * adds a skin, an optional costume, a portrait path and a character-select style description. When
 * a character is picked, its per-character hook runs on each peer, and only the master client or
 * an offline game adds the starting and randomly rolled item cards after a short delay.
 */
using System.Collections.Generic;
using System.Linq;
using RepentanceCards.Core;

namespace RepentanceCards.Cards
{
    /// <summary>
    /// Seraphim set: an "all stats up" card.
    /// </summary>
    public class TheHalo : IsaacCard
    {
        public override string Title => "The Halo";
        public override string Quote => "All stats up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 101;
        public override string FallbackArt => "halo";
        public override IsaacSet Set => IsaacSet.Seraphim;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Each value here is 1.10 or 0.9, so every one of the five stat lines reads +10%.
            // Attack speed runs the other way: in these cards, a value below 1 is listed as a
            // gain.
            gun.damage = 1.10f;
            gun.attackSpeed = 0.9f;
            gun.projectileSpeed = 1.10f;
            stats.movementSpeed = 1.10f;
            stats.health = 1.10f;
        }

        /// <summary>
        /// The percentages are literal strings, so changing a value in ApplyTemplate needs a
        /// matching edit here.
        /// </summary>
        public override CardInfoStat[] StatLines => new[]
        {
            Up("Damage", "+10%"), Up("Attack speed", "+10%"), Up("Shot speed", "+10%"),
            Up("Move speed", "+10%"), Up("Health", "+10%")
        };
    }

    public class HolyGrail : IsaacCard
    {
        public override string Title => "Holy Grail";
        public override string Quote => "Flight + HP up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Uncommon;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 184;
        public override string FallbackArt => "grail";
        public override IsaacSet Set => IsaacSet.Seraphim;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Gravity 0.35 is listed as -65% and two jumps as +2, and that pair is what the Flight
            // in the quote amounts to. Dead Dove and Azazel use the same pattern.
            stats.gravity = 0.35f;
            stats.numberOfJumps = 2;
            stats.health = 1.25f;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Health", "+25%"), Up("Gravity", "-65%"), Up("Jumps", "+2")
        };
    }

    public class DeadDove : IsaacCard
    {
        public override string Title => "Dead Dove";
        public override string Quote => "Flight + spectral tears";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 185;
        public override string FallbackArt => "dove";
        public override IsaacSet Set => IsaacSet.Seraphim;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Spectral tears: shots pass through walls.
            gun.ignoreWalls = true;
            // Same low gravity and extra jumps as Holy Grail, but with no health change.
            stats.gravity = 0.35f;
            stats.numberOfJumps = 2;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Spectral shots", "Yes"), Up("Gravity", "-65%"), Up("Jumps", "+2")
        };
    }

    public class Rosary : IsaacCard
    {
        public override string Title => "Rosary";
        public override string Quote => "Faith up";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 72;
        public override string FallbackArt => "rosary";
        public override IsaacSet Set => IsaacSet.Seraphim;

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Health 1.3 is shown as +30% and attack speed 0.92 as +8%, since lower attack speed
            // values are listed as gains.
            stats.health = 1.3f;
            gun.attackSpeed = 0.92f;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Health", "+30%"), Up("Attack speed", "+8%")
        };
    }

    public class HolyLight : IsaacCard
    {
        public override string Title => "Holy Light";
        public override string Quote => "Holy shot";
        public override string Effect => "Your shots burst in holy light on impact.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 374;
        public override string FallbackArt => "light";
        public override IsaacSet Set => IsaacSet.Seraphim;

        // The holy burst is the vanilla Explosive Bullet effect.
        public override string[] BorrowedEffects => new[] { VanillaEffects.Explosive };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Only damage and shot colour are set here. The burst described in Effect is not set
            // in this method; the card names it through BorrowedEffects instead.
            gun.damage = 1.1f;
            gun.projectileColor = new UnityEngine.Color(1f, 0.95f, 0.55f, 1f); // holy gold
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Holy explosion", "On hit"), Up("Damage", "+10%")
        };
    }

    /// <summary>
    /// The holy shield: blocks the first hit taken each battle.
    /// </summary>
    public class HolyMantle : IsaacCard
    {
        public override string Title => "Holy Mantle";
        public override string Quote => "Holy shield";
        public override string Effect => "The first hit you take each battle is blocked.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 313;
        public override string FallbackArt => "mantle";
        public override IsaacSet Set => IsaacSet.Seraphim;
        public override CardInfoStat[] StatLines => new[] { Up("Holy shield", "1 hit per battle") };
    }

    /// <summary>
    /// Sacred Heart's homing tears are the vanilla homing effect, borrowed.
    /// </summary>
    public class SacredHeart : IsaacCard
    {
        public override string Title => "Sacred Heart";
        public override string Quote => "Homing shots";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 182;
        public override string FallbackArt => "heart_holy";
        public override IsaacSet Set => IsaacSet.Seraphim;

        /// <summary>
        /// Homing here is a VanillaEffects key that is matched against that class's candidate card
        /// names, not a card title.
        /// </summary>
        public override string[] BorrowedEffects => new[] { VanillaEffects.Homing };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // A large damage gain paid for with slower fire and slower shots. Attack speed 1.35 is
            // listed as a -35% loss and projectile speed 0.8 as -20%.
            gun.damage = 2f;
            gun.attackSpeed = 1.35f;
            gun.projectileSpeed = 0.8f;
            stats.health = 1.15f;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Homing", "Yes"), Up("Damage", "+100%"), Up("Health", "+15%"),
            Down("Attack speed", "-35%"), Down("Shot speed", "-20%")
        };
    }

    public class Godhead : IsaacCard
    {
        public override string Title => "Godhead";
        public override string Quote => "God tears";
        public override string Effect => "Homing shots with a holy aura that hurts nearby enemies.";
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Rare;
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.TechWhite;
        public override int IsaacId => 331;
        /// <summary>
        /// Shares the light fallback art name with Holy Light.
        /// </summary>
        public override string FallbackArt => "light";
        public override IsaacSet Set => IsaacSet.Seraphim;

        public override string[] BorrowedEffects => new[] { VanillaEffects.Homing };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Attack speed 1.2 is the only template value, and it appears as the -20% attack speed
            // line.
            gun.attackSpeed = 1.2f;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Homing", "Yes"), Up("Damage aura", "Yes"), Down("Attack speed", "-20%")
        };
    }

    /// <summary>
    /// Base class for the playable character cards. On top of the stats and
    /// the skin, each character may bring starting items, a number of random
    /// items and an optional cosmetic costume.
    /// </summary>
    public abstract class CharacterCard : IsaacCard
    {
        /// <summary>
        /// Common rarity and the shared character fallback art are defaults that none of the
        /// characters below override.
        /// </summary>
        public override CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        public override string FallbackArt => "character";

        // Portrait name used for the card art.
        public abstract string Portrait { get; }
        /// <summary>
        /// File name of the character's skin sprite sheet, for example character_001_isaac.png for
        /// Isaac.
        /// </summary>
        public abstract string SkinSheet { get; }
        /// <summary>
        /// Null means the character wears no costume. Isaac and ??? keep this default.
        /// </summary>
        public virtual string CostumeSheet => null;
        /// <summary>
        /// Builds the portrait path from Portrait: "cain" gives ui/stage/playerportrait_cain.png.
        /// </summary>
        public override string IsaacArtPath => "ui/stage/playerportrait_" + Portrait + ".png";

        /// <summary>Names of the cards added to the player the moment this
        /// character is chosen.</summary>
        public virtual string[] StartingItems => new string[0];

        /// <summary>Cards of the registry's item pool to roll on top
        /// of the above.</summary>
        public virtual int RandomItems => 0;

        /// <summary>Reads like a character select entry, with what the
        /// character brings on top of the stats.</summary>
        protected override string GetDescription()
        {
            // Opens with the bold CHARACTER tag and the quoted Quote, and adds Effect only when it
            // is non-empty. For Magdalene this gives CHARACTER, "Extra health, less speed", then
            // Starts with: Yum Heart in smaller text.
            string desc = "<b>CHARACTER</b>\n\"" + Quote + "\"";
            if (!string.IsNullOrEmpty(Effect)) desc += "\n" + Effect;
            // Only the named StartingItems are listed. RandomItems never appears here, so Isaac's
            // random item shows only through his Effect text.
            if (StartingItems.Length > 0)
                desc += "\n<size=75%>Starts with: " + string.Join(", ", StartingItems) + "</size>";
            return desc;
        }

        public override void OnPicked(Player player, Gun gun, GunAmmo gunAmmo,
            CharacterData data, HealthHandler health, Gravity gravity,
            Block block, CharacterStatModifiers characterStats)
        {
            // The per-character hook runs first and before the master-client check, so it executes
            // on every peer that runs OnPicked.
            OnCharacterChosen(player, gun, data, characterStats);

            // Starting items are handed out by the master client only, so
            // they are not added twice across peers.
            if (!Photon.Pun.PhotonNetwork.OfflineMode)
                if (!Photon.Pun.PhotonNetwork.IsMasterClient) return;
            // Characters with no named items and no random items stop here, so no delayed callback
            // is scheduled for them.
            if (StartingItems.Length == 0 && RandomItems == 0) return;
            // Deferred so the items are added after the pick has finished.
            UnboundLib.ExtensionMethods.ExecuteAfterSeconds(RepentancePlugin.Instance, 0.4f, () =>
            {
                // Any exception inside the delayed callback is caught and logged with the card
                // title, so a failed lookup or add does not escape the timer.
                try
                {
                    var items = new System.Collections.Generic.List<CardInfo>();
                    foreach (var name in StartingItems)
                    {
                        // Names the registry does not resolve are skipped without a log entry, so
                        // a misspelled starting item simply gives nothing.
                        var info = CardRegistry.Get(name);
                        if (info != null) items.Add(info);
                    }
                    // The roll pool is the registry's items minus the starting items already
                    // gathered, so a random roll never repeats a starting item.
                    var rolls = CardRegistry.Items
                        .Where(c => !items.Contains(c)).ToList();
                    // Each pick is removed from the pool, so rolls never repeat, and the loop ends
                    // early if the pool runs dry. For example, Isaac with RandomItems 1 and a pool
                    // of 40 picks one index from 0 to 39, because Unity's int Range excludes the
                    // upper bound.
                    for (int i = 0; i < RandomItems && rolls.Count > 0; i++)
                    {
                        var pick = rolls[UnityEngine.Random.Range(0, rolls.Count)];
                        rolls.Remove(pick);
                        items.Add(pick);
                    }
                    // Starting items are added first, in their listed order, followed by the
                    // rolled items in roll order.
                    foreach (var card in items)
                        ModdingUtils.Utils.Cards.instance.AddCardToPlayer(
                            player, card, false, "", 0, 0, true);
                }
                catch (System.Exception e)
                {
                    RepentancePlugin.Log.LogError($"[{Title}] starting items: {e}");
                }
            });
        }

        /// <summary>
        /// Hook for extra per-character setup on pick. It is empty by default, and none of the
        /// characters below override it.
        /// </summary>
        protected virtual void OnCharacterChosen(Player player, Gun gun, CharacterData data, CharacterStatModifiers stats) { }
    }

    /// <summary>Isaac - the D6: starts with one random item.</summary>
    public class IsaacCharacter : CharacterCard
    {
        public override string Title => "Isaac";
        public override string Quote => "The D6";
        public override string Effect => "Starts with a random Isaac item.";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.ColdBlue;
        public override string Portrait => "isaac";
        public override string SkinSheet => "character_001_isaac.png";
        /// <summary>
        /// Isaac brings no named starting items and sets no template values of his own, only one
        /// roll from the item pool.
        /// </summary>
        public override int RandomItems => 1;
        public override CardInfoStat[] StatLines => new[] { Up("Random item", "+1") };
    }

    /// <summary>Magdalene - extra health, slightly slower; starts with Yum
    /// Heart.</summary>
    public class MagdaleneCharacter : CharacterCard
    {
        public override string Title => "Magdalene";
        public override string Quote => "Extra health, less speed";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        public override string Portrait => "magdalene";
        public override string SkinSheet => "character_002_magdalene.png";
        public override string CostumeSheet => "character_002_maggiesbeautifulgoldenlocks.png";
        /// <summary>
        /// Looked up by this exact name in the registry when Magdalene is picked, and added only by
        /// the master client or in an offline game.
        /// </summary>
        public override string[] StartingItems => new[] { "Yum Heart" };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Health 1.5 and move speed 0.85 appear as +50% and -15%.
            stats.health = 1.5f;
            stats.movementSpeed = 0.85f;
        }

        public override CardInfoStat[] StatLines => new[] { Up("Health", "+50%"), Down("Move speed", "-15%") };
    }

    /// <summary>Cain - more damage, faster and an extra bullet, but
    /// fragile.</summary>
    public class CainCharacter : CharacterCard
    {
        public override string Title => "Cain";
        public override string Quote => "Fast and lucky, but fragile";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.NatureBrown;
        public override string Portrait => "cain";
        public override string SkinSheet => "character_003_cain.png";
        public override string CostumeSheet => "character_003_cainseyepatch.png";

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = 1.2f;
            stats.movementSpeed = 1.15f;
            stats.health = 0.8f;
            // Ammo is a flat 1, shown as +1 rather than as a percentage like the other lines.
            gun.ammo = 1;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Damage", "+20%"), Up("Move speed", "+15%"), Up("Ammo", "+1"), Down("Health", "-20%")
        };
    }

    /// <summary>Judas - powerful but frail; starts with the Book of Belial.</summary>
    public class JudasCharacter : CharacterCard
    {
        public override string Title => "Judas";
        public override string Quote => "Glass cannon";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string Portrait => "judas";
        public override string SkinSheet => "character_004_judas.png";
        public override string CostumeSheet => "character_004_judasfez.png";
        /// <summary>
        /// Judas's one starting item, resolved by exact name in the registry like every other
        /// starting item.
        /// </summary>
        public override string[] StartingItems => new[] { "The Book of Belial" };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Damage 1.35 is traded against health 0.6, and the stat lines show these as +35% and
            // -40%.
            gun.damage = 1.35f;
            stats.health = 0.6f;
        }

        public override CardInfoStat[] StatLines => new[] { Up("Damage", "+35%"), Down("Health", "-40%") };
    }

    /// <summary>??? / Blue Baby - a little of every stat up.</summary>
    public class BlueBabyCharacter : CharacterCard
    {
        /// <summary>
        /// The title is the literal three question marks, while the portrait and skin use the name
        /// bluebaby.
        /// </summary>
        public override string Title => "???";
        public override string Quote => "Soul hearts only";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.ColdBlue;
        public override string Portrait => "bluebaby";
        public override string SkinSheet => "character_006_bluebaby.png";

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Four small gains with no downside. Damage 1.05 appears as +5%.
            stats.health = 1.2f;
            stats.movementSpeed = 1.1f;
            gun.damage = 1.05f;
            gun.projectileSpeed = 1.1f;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Health", "+20%"), Up("Move speed", "+10%"), Up("Damage", "+5%"), Up("Shot speed", "+10%")
        };
    }

    /// <summary>Eve - faster but weaker; starts with Whore of Babylon.</summary>
    public class EveCharacter : CharacterCard
    {
        public override string Title => "Eve";
        public override string Quote => "Stronger when cornered";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string Portrait => "eve";
        public override string SkinSheet => "character_005_eve.png";
        public override string CostumeSheet => "character_005_evehead.png";
        /// <summary>
        /// Eve's starting item, granted on pick like the other named items.
        /// </summary>
        public override string[] StartingItems => new[] { "Whore of Babylon" };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Damage 0.85 is listed as a Down line of -15%, and move speed 1.1 as +10%.
            gun.damage = 0.85f;
            stats.movementSpeed = 1.1f;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Move speed", "+10%"), Down("Damage", "-15%")
        };
    }

    /// <summary>Samson - a little more health and speed; starts with Bloody
    /// Lust.</summary>
    public class SamsonCharacter : CharacterCard
    {
        public override string Title => "Samson";
        public override string Quote => "Rage builds as he bleeds";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string Portrait => "samson";
        public override string SkinSheet => "character_007_samson.png";
        public override string CostumeSheet => "character_007_samsonshairandbandanna.png";
        public override string[] StartingItems => new[] { "Bloody Lust" };

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Health 1.1 and move speed 1.05 give the +10% and +5% lines.
            stats.health = 1.1f;
            stats.movementSpeed = 1.05f;
        }

        public override CardInfoStat[] StatLines => new[] { Up("Health", "+10%"), Up("Move speed", "+5%") };
    }

    /// <summary>Azazel - flight and heavy damage up close; long-range damage
    /// is reduced but not removed.</summary>
    public class AzazelCharacter : CharacterCard
    {
        public override string Title => "Azazel";
        public override string Quote => "Short-range blood blasts";
        public override string Effect => "Flies. Huge damage up close, weak at range.";
        public override CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string Portrait => "azazel";
        public override string SkinSheet => "character_008_azazel.png";
        public override string CostumeSheet => "character_008_azazelhead.png";

        public override void ApplyTemplate(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Damage 1.5 is the close-range figure. The damageAfterDistanceMultiplier of 0.35 is
            // shown as -65% long-range damage.
            gun.damage = 1.5f;
            gun.damageAfterDistanceMultiplier = 0.35f;
            gun.projectileColor = new UnityEngine.Color(0.7f, 0.05f, 0.1f, 1.0f); // blood
            stats.gravity = 0.3f;
            // Gravity 0.3 and three jumps give the flight line, and health 0.75 is the -25% cost.
            stats.numberOfJumps = 3;
            stats.health = 0.75f;
        }

        public override CardInfoStat[] StatLines => new[]
        {
            Up("Damage (close)", "+50%"), Up("Flight", "Yes"),
            Down("Long-range damage", "-65%"), Down("Health", "-25%")
        };
    }
}
