using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game settings asset: the story points a game can start from. The first point is where a new
/// game starts.
/// </summary>
[CreateAssetMenu(menuName = "ScriptableObject/Settings")]
public class Settings : ScriptableObject
{
    [Serializable]
    public class StoryPoint
    {
        public string name;
        /// <summary>"scene/portal"</summary>
        public string sceneRoom;
        /// <summary>"Quest" or "Quest/knot"</summary>
        public string questKnot;
    }

    public List<StoryPoint> points;
}
