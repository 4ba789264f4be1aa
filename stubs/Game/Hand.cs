// Stand-in for the game's player hand: what it holds, its grip stamina and the sprite it shows.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Hand : MonoBehaviour
{
    public SpriteRenderer handSprite;
    public Transform handModel;
    public Item currentItem;
    public HandItem handItem;
    public float gripStrength = 10f;
    public bool holding;
    public bool canInteract = true;
    public bool moveLocked;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSprite(Sprite sprite)
    {
        handSprite.sprite = sprite;
    }

    public void SetCanInteract(bool value) { canInteract = value; }

    public void Disable()
    {
        holding = false;
        canInteract = false;
        enabled = false;
    }
}
