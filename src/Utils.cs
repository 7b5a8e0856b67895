using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Clone of template, under parent (local position kept) or at the root.
    /// </summary>
    public static GameObject duplicate(GameObject template, Transform parent = null)
    {
        GameObject clone = Object.Instantiate(template);
        clone.name = template.name;
        if (parent != null)
        {
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = template.transform.localPosition;
        }
        return clone;
    }

    public static T randomItem<T>(this T[] items)
    {
        return items[Random.Range(0, items.Length)];
    }

    public static T randomItem<T>(this List<T> items)
    {
        return items[Random.Range(0, items.Count)];
    }

    /// <summary>
    /// Shuffled copy of the list.
    /// </summary>
    public static List<T> Shuffle<T>(List<T> list)
    {
        List<T> result = new List<T>(list);
        for (int i = result.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T item = result[i];
            result[i] = result[j];
            result[j] = item;
        }
        return result;
    }

    /// <summary>
    /// Names of the story's top-level knots.
    /// </summary>
    public static List<string> getKnots(this Ink.Runtime.Story story)
    {
        return new List<string>(story.mainContentContainer.namedContent.Keys);
    }
}
