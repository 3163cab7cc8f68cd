/*
 * Stores one of three callbacks with its arguments so it can run later as an ITurn: a plain
 * actor-to-target action, a damage action with an amount and a no-experience flag, or an item
 * action. Process passes the turn itself to the callback so the callback can call Finish when its
 * work is done, and IsFinish reports that flag.
 */
using System;
using UnityEngine;

public class Turn : ITurn
{
    System.Action<Character, Character, Turn> action;
    System.Action<Character, Character, int, bool, Turn> actionDamage;
    System.Action<Item, Character, Character, Turn> actionItem;
    Character actor;
    Character target;
    Item item;
    private bool isFinish;
    int damage;
    bool isNoExperience;

    public Turn(System.Action<Character, Character, Turn> action, Character actor, Character target)
    {
        this.action = action;
        this.actor = actor;
        this.target = target;
    }

    public Turn(System.Action<Character, Character, int, bool, Turn> actionDamage, Character actor, Character target, int damage, bool isNoExperience = false)
    {
        this.actionDamage = actionDamage;
        this.actor = actor;
        this.target = target;
        this.damage = damage;
        this.isNoExperience = isNoExperience;
    }

    public Turn(System.Action<Item, Character, Character, Turn> actionItem, Item item, Character actor, Character target)
    {
        this.actionItem = actionItem;
        this.item = item;
        this.actor = actor;
        this.target = target;
    }

    /// <summary>
    /// Each constructor sets only one delegate, so at most one branch runs; if that delegate was
    /// null, Process does nothing and the turn stays unfinished until something calls Finish.
    /// </summary>
    public void Process()
    {
        if(action != null)
        {
            action(actor, target, this);
        }
        else if(actionDamage != null)
        {
            actionDamage(actor, target, damage, isNoExperience, this);
        }
        else if (actionItem != null)
        {
            actionItem(item, actor, target, this);
        }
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
