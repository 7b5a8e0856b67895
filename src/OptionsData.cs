/*
 * Holds player options that persist across runs. Save stores them in PlayerPrefs under one key, as
 * JSON passed through SaveGame.Encrypt; Load reverses this with SaveGame.Decrypt and falls back to
 * defaults when the key is absent.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;

[System.Serializable]
public class OptionsData
{
    private const string OptionsKey = "Options";
    
    public int RunCompleted = 0;
    public bool Mastery = false;

    public float SoundVolume = 100;
    public float MusicVolume = 100;

    public Game.Difficulty Difficulty = Game.Difficulty.Normal;

    public void Save()
    {
        var json = JsonUtility.ToJson(this);
        json = SaveGame.Encrypt(json);
        PlayerPrefs.SetString(OptionsKey, json);
        PlayerPrefs.Save();

        // Audio is refreshed only when it already exists.
        if(Game.Audio != null)
        {
            Game.Audio.UpdateFromOptions();
        }
    }

    public Game.Difficulty GetDifficulty()
    {
        // New game plus forces Hard, whatever difficulty is stored.
        if(Game.SaveData.newGamePlus)
        {
            return Game.Difficulty.Hard;
        }

        return Difficulty;
    }

	public static OptionsData Load()
	{
        OptionsData data = new OptionsData();

        if (PlayerPrefs.HasKey(OptionsKey))
        {
            var str = PlayerPrefs.GetString(OptionsKey);
            str = SaveGame.Decrypt(str, false);
            data = JsonUtility.FromJson<OptionsData>(str);
        }

        return data;
	}
}
