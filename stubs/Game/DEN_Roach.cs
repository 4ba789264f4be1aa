// Stand-in for the game's roaches (plain and precious kinds, giant roach) and the crawler.
using System.Runtime.CompilerServices;

public class DEN_Roach : Denizen
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEnable() { base.OnEnable(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Start() { base.Start(); }
}

public class DEN_GiantRoach : Denizen { }

public class DEN_Crawler : DEN_BasicNavigator { }
