/*
 * Holds combat configuration as a Unity asset: an ordered list of stages, each with an HP value, a
 * control-flip flag and patterns of combat actions that can be disabled individually.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombatPatternConfig : ScriptableObject
{
    [System.Serializable]
    public class CombatPattern
    {
        [SerializeField]
        public List<CombatAction> actions;
        public bool enabled = true;
        
    }
    [System.Serializable]
    public class CombatStage
    {
        public float HP = 100;
        [SerializeField]
        public List<CombatPattern> patterns;

        [SerializeField]
        public bool flipControls = false;

    }
    public List<CombatStage> stages;

    public bool patternShuffle = true;
}
