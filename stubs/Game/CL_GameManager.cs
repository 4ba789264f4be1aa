// Stand-in for the game's game manager: the current gamemode and pausing (Escape toggles the pause menu).
using System.Runtime.CompilerServices;
using UnityEngine;

public class CL_GameManager : MonoBehaviour
{
    public static CL_GameManager gMan;
    public M_Gamemode gamemode;
    public GameObject pauseMenu;
    public bool isPaused;

    void Awake() { gMan = this; }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) SetPause(!isPaused);
    }

    public void Pause() { SetPause(true); }

    public void UnPause() { SetPause(false); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPause(bool pause)
    {
        isPaused = pause;
        Time.timeScale = pause ? 0f : 1f;
        if (pauseMenu != null) pauseMenu.SetActive(pause);
    }
}
