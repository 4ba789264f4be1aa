// Stand-in for the game's weather session event: the weather object it shows and the debuff it puts on the player.
using UnityEngine;

public class SessionEventModule_Weather : ScriptableObject
{
    public GameObject weatherObjectAsset;
    public BuffContainer weatherDebuff;
}
