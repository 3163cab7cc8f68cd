/*
 * Stores a wait callback with a number of seconds. The callback receives the turn so it can call
 * Finish once the wait is over.
 */
using System;
using UnityEngine;

public class TurnWait : ITurn
{
    private System.Action<float, TurnWait> action;
    private bool isFinish;
    private float seconds;

    public TurnWait(System.Action<float, TurnWait> action, float seconds)
    {
        this.action = action;
        this.seconds = seconds;
    }

    public void Process()
    {
        action(seconds, this);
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
