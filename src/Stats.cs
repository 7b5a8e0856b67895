using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts player stats and unlocks achievements.
/// </summary>
public class Stats : MonoBehaviour
{
    public enum Stat
    {
        PARRY
    }

    public enum Achievement
    {
        DEFEAT_THE_MASTA,
        FINISH_THE_GAME
    }

    readonly Dictionary<Stat, int> m_Stats = new Dictionary<Stat, int>();

    public void AddStat(Stat stat, int amount)
    {
        int value;
        m_Stats.TryGetValue(stat, out value);
        m_Stats[stat] = value + amount;
        Debug.Log("STAT " + stat + " " + m_Stats[stat]);
    }

    public void AddAchievement(Achievement achievement)
    {
        Debug.Log("ACHIEVEMENT " + achievement);
    }

    /// <summary>
    /// Name as the story gives it, e.g. play("achievement", "FINISH_THE_GAME").
    /// </summary>
    public void AddAchievement(string name)
    {
        AddAchievement((Achievement)Enum.Parse(typeof(Achievement), name));
    }
}
