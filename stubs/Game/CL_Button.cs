// Stand-in for the game's pressable button (a level fixture with its own renderers).
using UnityEngine;

public class CL_Button : MonoBehaviour
{
}
