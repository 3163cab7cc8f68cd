/*
 * Stores an effect callback with a character, an effect type number, the target positions and a
 * color. Process passes the turn along so the callback can mark it finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TurnEffect : ITurn
{
    System.Action<Character, int, List<Vector2>, TurnEffect, Color> action;
    Character character;
    private bool isFinish;
    List<Vector2> positionList;
    int effectType;
    Color color;

    /// <summary>
    /// If no color is given it is default(Color), with every component zero, so the callback
    /// receives transparent black.
    /// </summary>
    public TurnEffect(System.Action<Character, int, List<Vector2>, TurnEffect, Color> action, Character character, int effectType, List<Vector2> positionList, Color color = default(Color))
    {
        this.action = action;
        this.character = character;
        this.positionList = positionList;
        this.effectType = effectType;
        this.color = color;
    }

    public void Process()
    {
        action(character, effectType, positionList, this, color);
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
