/*
 * Stores a trap callback for the player and passes isForce through unchanged. The callback gets
 * the turn so it can call Finish, which IsFinish reads back.
 */
using System;
using UnityEngine;

public class TurnTrap : ITurn
{
    Player player;
    System.Action<Trap, Player, TurnTrap, bool> action;
    private bool isFinish;
    Trap trap;
    bool isForce;

    public TurnTrap(System.Action<Trap, Player, TurnTrap, bool> action, Trap trap, Player player, bool isForce)
    {
        this.action = action;
        this.trap = trap;
        this.player = player;
        this.isForce = isForce;
    }

    public void Process()
    {
        action(trap, player, this, isForce);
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
