/*
 * Holds the saved game state as a ScriptableObject: player dress, target scene and portal, current
 * task and quest, and flags for new game plus and sprint. Tokens form a free-form key–value store.
 * SetToken replaces any entry with the same key and keeps the list sorted by key. GetToken returns
 * null for an absent key or before any token has been set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script which defines all data that is serialized to save game.
/// </summary>
public class SaveData : ScriptableObject
{
    public string playerDress = "normal";

	public string targetScene;
	public string targetPortal;
    public string task;
    public string cutsceneMusic;
    public string questActive;

	public float specialCharge;
    public float healthBonus;

	public List<Token> tokens;

    public bool newGamePlus;
    public bool sprint;

    [Serializable]
    public class Token
	{
        public string key;
        public string value;
    };

    public string GetToken(string key)
    {
        if ( (tokens != null) && (tokens.Exists( x => x.key == key)) )
        {
            return tokens.Find(x => x.key == key).value; 

        }
        return null;
    }

    public string SetToken(string key, string value)
    {
        if (tokens == null)
        {
            tokens = new List<Token>();
        }

        // Removing first keeps one entry per key, and sorting makes the stored order independent
        // of insertion order.
        tokens.RemoveAll(x => x.key == key);
        tokens.Add(new Token { key = key, value = value });

        tokens.Sort((a, b) => { return a.key.CompareTo(b.key); });

        return null;
    }


    /// <summary>
    /// Creates a new prefab with default values
    /// </summary>
    /// <returns>New prefab instance</returns>
    public static SaveData Create()
    {
        // Creates a fresh in-memory instance holding the field defaults, such as the "normal"
        // dress.
        return CreateInstance<SaveData>();
    }
}
