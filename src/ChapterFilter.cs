/*
 * Shows or hides every child of this object based on the current chapter and on which dialogue
 * knots have been visited. The check runs once in Start and again each time the object is
 * re-enabled after that.
 */
using UnityEngine;

public class ChapterFilter : MonoBehaviour {
    public int FromChapter = 1;
    public int LastInChapter = 1000;
    public string[] KnotsVisited;

    private bool started;

    void Start()
    {
        started = true;
        UpdateVisibility();
    }
    void OnEnable()
    {
        // OnEnable runs before Start on the first activation, so this guard leaves the first check
        // to Start.
        if (started)
        {
            UpdateVisibility();
        }
    }
    void UpdateVisibility()
    {
        int chapter = Game.CurrentChapter;

        bool show = chapter >= FromChapter && chapter <= LastInChapter;
        if (show)
        {
            // Every entry must pass for the content to show. A "chapter:" prefix limits an entry
            // to that chapter, and other chapters skip it. A "!" requires that none are visited,
            // and "|" separates alternatives. Example: "2:!a|b" in chapter 2 hides the content if
            // a or b was visited.
            foreach (var s in KnotsVisited)
            {
                string knot = s;
                if (knot.Contains(":"))
                {
                    string[] parts = knot.Split(':');
                    // The prefix must be an integer; int.Parse throws otherwise.
                    int chap = int.Parse(parts[0]);
                    if (chap != chapter)
                        continue;
                    knot = parts[1];
                }
                bool negate = knot.StartsWith("!");
                // Removes every "!" in the entry, not only the leading one.
                knot = knot.Replace("!", string.Empty);

                string[] knots = knot.Split('|');                
                bool anyVisited = false;
                for (int i=0; i<knots.Length;i++) {
                    if (Game.cutscene.KnotVisited(knots[i])) {                        
                        anyVisited = true;
                        break;
                    }                    
                }
                // A plain entry fails when nothing was visited, and a negated entry fails when
                // something was.
                if (anyVisited == negate)
                {
                    show = false;
                    break;
                }
            }
        }
        Debug.Log("======  FILTER " + name + " currentChapter " + chapter + " min " + FromChapter + " max " + LastInChapter + " visible " + show);
        SetContentVisible(show);
    }

    void SetContentVisible(bool visible)
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(visible);
        }
    }
}
