/*
 * Stores a move callback for a character going from currentPosition to nextPosition. Process
 * passes the turn so the callback can call Finish when the move completes, and IsFinish then
 * reports it.
 */
using System;
using UnityEngine;

public class TurnMove : ITurn
{
    System.Action<Character, Vector2, Vector2, TurnMove> action;
    Character character;
    private bool isFinish;
    Vector2 currentPosition;
    Vector2 nextPosition;

    public TurnMove(System.Action<Character, Vector2, Vector2, TurnMove> action, Character character, Vector2 currentPosition, Vector2 nextPosition)
    {
        this.action = action;
        this.character = character;
        this.currentPosition = currentPosition;
        this.nextPosition = nextPosition;
    }

    public void Process()
    {
        action(character, currentPosition, nextPosition, this);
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
