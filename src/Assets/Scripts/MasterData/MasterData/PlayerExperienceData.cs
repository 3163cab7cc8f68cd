/*
 * Serializable row for one player level's experience and HP.
 */
using UnityEngine;


[System.Serializable]
public class PlayerExperienceData
{
    public int level;
    public int experience;
    public int hp;
}
