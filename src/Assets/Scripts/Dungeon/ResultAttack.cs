/*
 * Holds an attack's damage, a level-up flag and a result type, which starts as Normal.
 */
using Const;
using UnityEngine;

public class ResultAttack
{
    public int damage;
    public bool isLevelUp;
    public AttackResultType resultType;

    public ResultAttack(int damage)
    {
        this.damage = damage;
        this.resultType = AttackResultType.Normal;
    }
}
