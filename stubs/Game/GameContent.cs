// Not a game class: the stand-in's content set; Build() makes the game's assets and its objects that exist before a run.
public static partial class GameContent
{
    static bool built;

    public static void Build()
    {
        if (built) return;
        built = true;
        BuildItems();
        BuildWorld();
    }
}
