// Stand-in for the game's effects manager: one shared handhold material per colour type.
using System.Collections.Generic;
using UnityEngine;

public class FXManager : MonoBehaviour
{
    static readonly Dictionary<CL_Handhold.HandholdColorType, Material> handholdMaterials =
        new Dictionary<CL_Handhold.HandholdColorType, Material>();

    public static Material GetSharedHandholdMaterial(Material current, CL_Handhold.HandholdColorType colorType)
    {
        Material m;
        if (handholdMaterials.TryGetValue(colorType, out m)) return m;
        m = current != null ? new Material(current) : new Material(Shader.Find("Standard"));
        m.name = "Handhold_" + colorType;
        m.color = colorType == CL_Handhold.HandholdColorType.breakable ? Color.yellow
            : colorType == CL_Handhold.HandholdColorType.icy ? new Color(0.45f, 0.75f, 1f) : Color.white;
        handholdMaterials[colorType] = m;
        return m;
    }
}
