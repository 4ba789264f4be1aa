// Stand-in for the game's player entity: camera, hands, grip stamina, movement state, perks.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ENT_Player : GameEntity
{
    static ENT_Player player;

    public Transform camRoot;
    public Transform camTransform;
    public Transform inventoryHandRoot;
    public Transform effectsRoot;
    public Hand[] hands;
    public List<Perk> perks = new List<Perk>();

    public float speed = 5f;
    public float sprintSpeed = 8f;
    public float jumpHeight = 1.2f;
    public float gravity = 20f;
    public float climbSpeed = 3f;
    public float maxGripStrength = 10f;
    public float currentClimbSpeed;
    public bool grounded = true;
    public Vector3 vel;

    public static ENT_Player GetPlayer() { return player; }

    public static Inventory GetInventory() { return player == null ? null : player.GetComponent<Inventory>(); }

    protected override void Awake()
    {
        base.Awake();
        player = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        health = maxHealth;
        foreach (Hand h in hands) h.gripStrength = maxGripStrength;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space)) Jump();
        for (int i = 0; i < hands.Length; i++)
            if (Input.GetKeyDown(i == 0 ? KeyCode.Mouse0 : KeyCode.Mouse1) && hands[i].handItem != null && hands[i].canInteract)
                hands[i].handItem.Use();
        currentClimbSpeed = climbSpeed * GetClimbMult();
        HandAnimation();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDestroy()
    {
        if (player == this) player = null;
    }

    // Each frame the hand shows the sprite of the item it holds.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void HandAnimation()
    {
        foreach (Hand h in hands)
            if (h.enabled) h.handSprite.sprite = h.currentItem == null ? null : h.currentItem.normalSprite;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump()
    {
        if (!grounded) return;
        vel.y = Mathf.Sqrt(2f * gravity * jumpHeight * Mathf.Max(0f, 1f + curBuffs.GetBuff("addJump")));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetClimbMult()
    {
        return Mathf.Max(0f, 1f + curBuffs.GetBuff("addClimb"));
    }

    public bool IsGrounded() { return grounded; }

    public Vector3 GetVelocity() { return vel; }

    public void Teleport(Vector3 position)
    {
        transform.position = position;
        vel = Vector3.zero;
    }

    // Lets go of every handhold.
    public void DropHang(float regrabDelay, float pushForce, bool playSound, string reason, bool fromDamage)
    {
        foreach (Hand h in hands) h.holding = false;
    }

    public void DamageGripStrength(float amount, bool holdingOnly)
    {
        foreach (Hand h in hands)
            if (h.enabled && (!holdingOnly || h.holding)) h.gripStrength = Mathf.Max(0f, h.gripStrength - amount);
    }

    public float GetLowestGripStrength()
    {
        float lowest = float.MaxValue;
        foreach (Hand h in hands)
            if (h.enabled) lowest = Mathf.Min(lowest, h.gripStrength);
        return lowest == float.MaxValue ? 0f : lowest;
    }

    // The run keeps its own copy of the perk, with its own modules.
    public void AddPerk(Perk perk)
    {
        if (perk == null) return;
        Perk copy = Instantiate(perk);
        copy.name = perk.name;
        copy.modules = new List<PerkModule>();
        foreach (PerkModule m in perk.modules) copy.modules.Add(m.Clone());
        foreach (PerkModule m in copy.modules) m.Initialize(copy, false);
        perks.Add(copy);
    }

    public void RemovePerk(string id, bool allStacks)
    {
        for (int i = perks.Count - 1; i >= 0; i--)
        {
            if (perks[i].id != id) continue;
            perks.RemoveAt(i);
            if (!allStacks) return;
        }
    }
}
