// Replacement for InControl's Key enum (the keys the game's Controls bind), written from this game's callers.
namespace InControl
{
    public enum Key
    {
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow,
        Return,
        Escape,
        P,
        S,
    }
}
