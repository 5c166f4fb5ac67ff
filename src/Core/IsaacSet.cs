/*
 * Names the sets a transformation comes from; None, listed first, is the default value 0.
 */
namespace RepentanceCards.Core
{
    public enum IsaacSet
    {
        None,
        Guppy,
        Seraphim,
        Leviathan,
        Spun,
        FunGuy
    }
}
