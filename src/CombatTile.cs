/*
 * Reskins a tile. The first SpriteRenderer found on it or its children gets the new sprite, and
 * every "grey-panel" frame in the child AnimatedSprite's clips is swapped for that sprite.
 */
using UnityEngine;

public class CombatTile : MonoBehaviour
{
	public AnimatedSprite m_Animation;

    public void SetSkin(Sprite skin)
    {
        var sr = GetComponentInChildren<SpriteRenderer>();
        sr.sprite = skin;

        // hack for awning
        var anim = GetComponentInChildren<AnimatedSprite>();
        foreach (var animation in anim.m_Animations)
        {
            for (int i = 0; i < animation.m_Frames.Length; i++)
            {
                if (animation.m_Frames[i].name == "grey-panel")
                {
                    // The array entry is replaced in place, so a later call finds no "grey-panel"
                    // frame unless the previous skin had that name.
                    animation.m_Frames[i] = skin;
                }
            }
        }
    }
}
