// Stand-in for the game's perk giver (the upgrade console of break rooms).
using UnityEngine;

public class UT_PerkGiver : MonoBehaviour
{
}
