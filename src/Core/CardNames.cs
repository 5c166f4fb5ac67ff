/*
 * Collects card names as compile-time string constants in four blocks: a general list, a block
 * starting with the Guppy items, names prefixed BOR_, and transformation names. Other code can
 * then refer to a card by an identifier rather than by a repeated literal.
 */
namespace RepentanceCards.Core
{
    /// <summary>
    /// Because these are const, each value is copied into every compiled caller, so a changed value
    /// only takes effect in code that is rebuilt against it.
    /// </summary>
    public static class CardNames
    {
        /// <summary>
        /// Each value is the exact text, including spacing, capitals and punctuation, so
        /// comparisons against it must match character for character; no two values in this class
        /// are equal.
        /// </summary>
        public const string Pentagram = "Pentagram";
        public const string TheMark = "The Mark";
        public const string Abaddon = "Abaddon";
        public const string LordOfThePit = "Lord of the Pit";
        public const string SpiritOfTheNight = "Spirit of the Night";
        public const string WhoreOfBabylon = "Whore of Babylon";
        public const string BookOfBelial = "The Book of Belial";
        public const string CeremonialRobes = "Ceremonial Robes";
        public const string TheHalo = "The Halo";
        public const string HolyGrail = "Holy Grail";
        public const string DeadDove = "Dead Dove";
        public const string Rosary = "Rosary";
        public const string HolyLight = "Holy Light";
        public const string HolyMantle = "Holy Mantle";
        public const string SacredHeart = "Sacred Heart";
        public const string Godhead = "Godhead";
        public const string SpoonBender = "Spoon Bender";
        public const string RubberCement = "Rubber Cement";
        public const string OuijaBoard = "Ouija Board";
        public const string WiggleWorm = "Wiggle Worm";
        public const string LumpOfCoal = "A Lump of Coal";
        public const string Proptosis = "Proptosis";
        public const string Ipecac = "Ipecac";
        public const string Technology = "Technology";
        public const string MutantSpider = "Mutant Spider";
        /// <summary>
        /// Identifiers cannot start with a digit, so names such as "20/20", "9 Volt" and "1up!" get
        /// spelled-out identifiers while the values keep their digits and symbols.
        /// </summary>
        public const string TwentyTwenty = "20/20";
        public const string SpiderBite = "Spider Bite";
        public const string CommonCold = "The Common Cold";
        public const string CricketsHead = "Cricket's Head";
        public const string WireCoatHanger = "Wire Coat Hanger";
        public const string TammysHead = "Tammy's Head";
        public const string YumHeart = "Yum Heart";
        public const string NineVolt = "9 Volt";
        public const string BloodyLust = "Bloody Lust";
        public const string BrotherBobby = "Brother Bobby";
        public const string CharmOfTheVampire = "Charm of the Vampire";
        public const string RoidRage = "Roid Rage";
        public const string Synthoil = "Synthoil";
        public const string ExperimentalTreatment = "Experimental Treatment";
        public const string Adrenaline = "Adrenaline";
        public const string Euthanasia = "Euthanasia";

        /// <summary>
        /// Five names here share the "Guppy's " prefix. The transformation value "Guppy" further
        /// down is distinct from them, but a prefix match on "Guppy" would catch all six.
        /// </summary>
        public const string GuppysHead = "Guppy's Head";
        public const string GuppysPaw = "Guppy's Paw";
        public const string GuppysTail = "Guppy's Tail";
        public const string GuppysHairball = "Guppy's Hairball";
        public const string GuppysCollar = "Guppy's Collar";
        public const string OddMushroomThin = "Odd Mushroom (Thin)";
        public const string OddMushroomLarge = "Odd Mushroom (Large)";
        public const string OneUp = "1up!";
        public const string BlueCap = "Blue Cap";

        /// <summary>
        /// The BOR_ prefix only groups the identifiers; the values carry no prefix, so
        /// BOR_Brimstone is just "Brimstone".
        /// </summary>
        public const string BOR_DeadCat = "Dead Cat";
        public const string BOR_ThePact = "The Pact";
        public const string BOR_Brimstone = "Brimstone";
        public const string BOR_GrowthHormones = "Growth Hormones";
        public const string BOR_SpeedBall = "Speed Ball";
        public const string BOR_MiniMush = "Mini Mush";
        public const string BOR_MagicMushroom = "Magic Mushroom";

        // Transformations
        public const string TransformGuppy = "Guppy";
        public const string TransformSeraphim = "Seraphim";
        public const string TransformLeviathan = "Leviathan";
        public const string TransformSpun = "Spun";
        /// <summary>
        /// FunGuyTransformation.Title spells out "Fun Guy" as its own literal instead of using this
        /// constant, so the two stay equal only while both literals match.
        /// </summary>
        public const string TransformFunGuy = "Fun Guy";
    }
}
