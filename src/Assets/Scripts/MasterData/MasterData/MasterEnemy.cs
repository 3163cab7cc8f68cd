/*
 * ScriptableObject holding one enemy's master stats. `new` hides UnityEngine.Object.name with a
 * serialized field.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Enemy", menuName = "CreateEnemy")]
public class MasterEnemy : ScriptableObject
{
    public int id;
    public new string name;
    public int experience;
    public int hp;
    public int attack;
    public int defense;
    public int evasion;
    public int dexterity;
    public int turn_num;
    public int effect_type;
}
