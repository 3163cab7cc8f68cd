/*
 * Serializable enemy stats extending CharacterStatus, filled from master data by Init and saved as
 * part of each enemy's save data.
 */
using System.Collections.Generic;

[System.Serializable]
public class EnemyStatus : CharacterStatus
{
    public int effectType;
    public Const.EnemyType attackType;
	/// <summary>
	/// Part of the serialized status, so light sleep survives save and load.
	/// </summary>
	public bool isLightSleep;
    public int dropRate;
    public void Init(EnemyData master)
    {
        this.name = master.name;
        this.experience = master.experience;
        // HP is randomised within ±10% and rounded: a master HP of 50 gives 45–55, and max_hp is
        // set equal to it.
        this.hp = this.max_hp = UnityEngine.Mathf.RoundToInt(UnityEngine.Random.Range(master.hp * 0.9f, master.hp * 1.1f));
        this.attack = this.max_attack = master.attack;
        this.defense = this.max_defense = master.defense;
        this.evasion = this.max_evasion = master.evasion;
        this.dexterity = this.max_dexterity = master.dexterity;
        this.turn_count = 100;
        this.turn_num = this.max_turn_num = master.turn_num;
        this.effectType = master.effect_type;
        this.attackType = master.attack_type;
        this.dropRate = master.drop_rate;

        // Init clears any earlier status effects.
        this.statusEffectList = new List<StatusEffect>();

        this.isLightSleep = false;
    }
}
