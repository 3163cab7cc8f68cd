/*
 * A hidden trap built from a trap master id. Its sprite index is offset by sprite_padding, it has
 * a reveal flag, and a durability counter decides when it should be removed.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Trap : Ornament
{
    public TrapData master { get; private set; }
    public bool isRevealed { get; private set; }
    public int durableValue { get; private set; }
    /// <summary>
    /// Offset of the trap sprites within the ornaments sheet. The id is added to it.
    /// </summary>
    int sprite_padding = 15;

    public Trap(int id)
    {        
        ornamentType = Const.OrnamentType.Trap;
        prefabImage = Resources.Load<Image>("Prefabs/MapObject");
        Sprite[] sprites = Resources.LoadAll<Sprite>("Field/Ornaments");
        sprite = sprites[sprite_padding + id];
        master = DungeonGlobal.GetTrapData(id);

        isRevealed = false;
        // Unity's integer Random.Range excludes the maximum, so durability starts at 2 or 3 uses.
        durableValue = Random.Range(2, 4);
    }

    public void ChangePitfalledSprite()
    {
        Sprite[] sprites = Resources.LoadAll<Sprite>("Field/Ornaments");
        // Sets the sprite on the displayed image to the one 8 further along. The sprite field
        // keeps its original value.
        image.sprite = sprites[sprite_padding + master.id + 8];
    }

    public string GetName()
    {
        return master.trap_name;
    }

    public void SetRevealedFlag(bool flag)
    {
        isRevealed = flag;
    }

    public void ConsumeDurable()
    {
        durableValue--;
    }

    /// <summary>
    /// True once ConsumeDurable has brought the counter to zero or below.
    /// </summary>
    public bool ShouldDestroy()
    {
        return durableValue <= 0;
    }

    public void SetDurableValue(int durableValue)
    {
        this.durableValue = durableValue;
    }
}
