/*
 * Builds one row of shuffled sprite tiles along a diagonal and slides it each frame, jumping back
 * after one sprite cycle so the row appears to scroll without end.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransitionRow : MonoBehaviour
{
  public GameObject TilePrefab;
  public List<Sprite> TilesSprites;
  private PoolGameObjects<SpriteRenderer> tiles; 

  private Vector3 origin;

  private float scrollOffset;

  private Vector2 tileOffset = new Vector2(8, 33);
  private int scrollLength;

  public float scrollSpeed = 10f;
  public int scrollDirection = 1;
  public int rowIndex = 1;

  void Start()
  {
    // Creates ten tiles more than there are sprites so the row still covers the view while it
    // scrolls.
    this.tiles = new PoolGameObjects<SpriteRenderer>(TilePrefab.GetComponent<SpriteRenderer>());
    this.origin = this.transform.position;

    this.TilesSprites = Utils.Shuffle (this.TilesSprites);

    SpriteRenderer tile;
    var tileCount = TilesSprites.Count + 10;
    this.scrollLength = TilesSprites.Count;
    for (int i = 0; i < tileCount; i++) 
    {
        tile = tiles.getItem(i);
        tile.gameObject.SetActive(true);
        // With a negative direction the indexes run from 10 downward, so the row starts ten steps
        // ahead of the origin.
        tile.transform.localPosition = tileOffset * (i * scrollDirection + (scrollDirection < 0 ? 10 : 0));  
        tile.sprite = TilesSprites[i % TilesSprites.Count];
    }
  }

  void Update()
  {
    this.scrollOffset += Time.deltaTime * this.scrollSpeed;

    this.transform.position = this.origin + (Vector3)(this.tileOffset * this.scrollOffset * (-this.scrollDirection));

    // After scrollLength steps the tile pattern repeats, since tile i and tile i plus the sprite
    // count share a sprite, so resetting to 0 looks unchanged.
    if (scrollOffset > scrollLength)
    {
      scrollOffset = 0;
    }
  }
}
