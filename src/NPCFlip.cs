/*
 * A trigger zone that makes any NPC entering it turn around, via Flip.
 */
using UnityEngine;

public class NPCFlip : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collider)
    {
        NPC npc = collider.GetComponent<NPC>();
        if (npc != null)
        {
            npc.Flip();
        }
    }

}
