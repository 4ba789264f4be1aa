// Stand-in for the game's handhold and its breakable and icy variants.
using System.Runtime.CompilerServices;
using UnityEngine;

public class CL_Handhold : MonoBehaviour
{
    public enum HandholdColorType { normal, breakable, icy }

    public HandholdColorType handholdColorType;
    public bool secure = true;
    public float dragMult = 1f;
    public float strainRate = 1f;
    public float velocityMult = 1f;
    public Renderer handholdRenderer;

    public void Start() { Initialize(); }

    // Sets the handhold up from its colour type; runs once when it enters the world.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
        if (handholdRenderer == null) handholdRenderer = GetComponentInChildren<Renderer>();
        if (handholdRenderer != null)
            handholdRenderer.sharedMaterial = FXManager.GetSharedHandholdMaterial(handholdRenderer.sharedMaterial, handholdColorType);
    }
}

public class CL_Handhold_Breakable : MonoBehaviour
{
    public float maxHoldTime = 4f;
    public bool useTotalHoldTime;
    public bool drainTotalHoldTime;
    public float slipSpeed = 1f;
    public float handShakeHoldTime = 1f;
    public float handShakeAmount = 0.02f;
    public float holdShakeAmount = 0.01f;
    public float holdShakeRate = 1f;
    public bool hideOnBreak;
}

public class CL_Handhold_Icy : MonoBehaviour
{
    public float maxHoldTime = 2f;
    public float slipSpeed = 1f;
    public float handShakeHoldTime = 1f;
    public float handShakeAmount = 0.03f;
}
