/*
 * Sets a sprite's sorting order from its world height so lower sprites draw in front, once at
 * start or every frame when UpdateEveryFrame is set.
 */
using UnityEngine;

public class UpdateDepth : MonoBehaviour
{
  public SpriteRenderer m_SpriteRenderer;
  public float Offset;
  public bool UpdateEveryFrame;

  void Awake()
  {
    if (m_SpriteRenderer == null)
    {
      m_SpriteRenderer = GetComponent<SpriteRenderer>();
      if (m_SpriteRenderer == null)
        m_SpriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }
  }

  void Start()
  {
    updateDepth();
  }

  public void updateDepth()
  {
    if (m_SpriteRenderer != null)
    {
      // Example: y 12.4 with Offset 0 gives -12, y -3.6 gives 4, so the lower sprite sorts above.
      m_SpriteRenderer.sortingOrder = -Mathf.RoundToInt(this.transform.position.y + Offset);
    }
  }

  void Update()
  {
    if (UpdateEveryFrame)
    {
      updateDepth();
    }
  }

  void OnDrawGizmosSelected()
  {
    Gizmos.color = Color.cyan;
    // Draws the sort baseline as a 60-unit horizontal line at y plus Offset.
    Gizmos.DrawLine(this.transform.position + Vector3.left * 30 + Vector3.up * Offset, this.transform.position + Vector3.right * 30 + Vector3.up * Offset);
  }
}
