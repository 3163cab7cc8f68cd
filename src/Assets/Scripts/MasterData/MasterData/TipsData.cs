/*
 * Serializable row pairing a tip id with its text.
 */
using UnityEngine;

[System.Serializable]
public class TipsData
{
    public int id;
    public string description;
}
