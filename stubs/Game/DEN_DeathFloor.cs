// Stand-in for the game's mass forms: the Mass (death floor), the Face and the Hunter.
using UnityEngine;

// The Mass rises under the level; massSpeedMult buffs make it faster.
public class DEN_DeathFloor : Denizen
{
    public float riseSpeed = 0.2f;

    protected override void Update()
    {
        transform.position += Vector3.up * riseSpeed * Mathf.Max(0f, 1f + curBuffs.GetBuff("massSpeedMult")) * Time.deltaTime;
    }
}

public class DEN_Face : Denizen { }

public class DEN_Hunter : DEN_BasicNavigator { }
