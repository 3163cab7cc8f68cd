/*
 * Stores an attack-motion callback for a character and a direction. Process hands the callback the
 * turn so it can call Finish once the motion is over, and IsFinish reports whether it has.
 */
using System;
using UnityEngine;

public class TurnAttackMotion : ITurn
{
    System.Action<Character, Vector2, TurnAttackMotion> action;
    Character character;
    private bool isFinish;
    Vector2 direction;

    public TurnAttackMotion(System.Action<Character, Vector2, TurnAttackMotion> action, Character character, Vector2 direction)
    {
        this.action = action;
        this.character = character;
        this.direction = direction;
    }

    public void Process()
    {
        action(character, direction, this);
    }

    public bool IsFinish()
    {
        return isFinish;
    }

    public void Finish()
    {
        isFinish = true;
    }
}
