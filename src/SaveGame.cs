using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps the current SaveData and writes it, encrypted, to PlayerPrefs.
/// </summary>
public class SaveGame : MonoBehaviour
{
    private const string SaveKey = "Save";

    // AES key and IV of the stored strings (saves and options).
    private static readonly byte[] Key = Encoding.UTF8.GetBytes("0uR-s4v3-k3y-f0r-th3-s4v3-f1l3s!");
    private static readonly byte[] IV = Encoding.UTF8.GetBytes("s4v3-1v-0f-16-by");

    public SaveData saveData;

    public void NewGame()
    {
        saveData = SaveData.Create();
    }

    public void SetNewGamePlus()
    {
        saveData.newGamePlus = true;
    }

    List<Dialogue> Quests
    {
        get
        {
            var quests = new List<Dialogue>(Game.cutscene.m_Quests);
            quests.AddRange(Game.cutscene.m_SideQuests);
            return quests;
        }
    }

    public void Save(string scene, string portal)
    {
        saveData.targetScene = scene;
        saveData.targetPortal = portal;
        Quests.ForEach(x => x.Save());

        PlayerPrefs.SetString(SaveKey, Encrypt(JsonUtility.ToJson(saveData)));
        PlayerPrefs.Save();
        Debug.Log("GAME SAVED " + scene + " / " + portal);
    }

    /// <summary>
    /// Restores the save: target scene and portal for Loading, dress, sprint, the quests' story
    /// states and the active quest.
    /// </summary>
    public void Load()
    {
        SaveData data = SaveData.Create();
        JsonUtility.FromJsonOverwrite(Decrypt(PlayerPrefs.GetString(SaveKey), false), data);
        Loading.TargetScene = data.targetScene;
        Loading.TargetPortal = data.targetPortal;

        // Dress and sprint are applied before the loaded data replaces the current one, as setDress
        // may clear the current task.
        Game.player.setDress(data.playerDress);
        Game.player.SetSprintAllowed(data.sprint);
        saveData = data;

        Dialogue.SetSaveLoad(true);
        Quests.ForEach(x => x.Load());
        if (!string.IsNullOrEmpty(data.questActive))
        {
            Game.cutscene.startQuest(data.questActive, null, false);
        }
    }

    public void Erase()
    {
        PlayerPrefs.SetString(SaveKey, string.Empty);
        PlayerPrefs.Save();
        Debug.Log("SAVE ERASED");
    }

    public bool HasSave(bool verbose)
    {
        bool hasSave = PlayerPrefs.HasKey(SaveKey) && !string.IsNullOrEmpty(PlayerPrefs.GetString(SaveKey));
        if (verbose)
        {
            Debug.Log("HAS SAVE " + hasSave);
        }
        return hasSave;
    }

    public static string Encrypt(string text)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(aes.CreateEncryptor(Key, IV).TransformFinalBlock(data, 0, data.Length));
        }
    }

    public static string Decrypt(string text, bool verbose)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] data = Convert.FromBase64String(text);
            string result = Encoding.UTF8.GetString(aes.CreateDecryptor(Key, IV).TransformFinalBlock(data, 0, data.Length));
            if (verbose)
            {
                Debug.Log("DECRYPTED " + result);
            }
            return result;
        }
    }
}
