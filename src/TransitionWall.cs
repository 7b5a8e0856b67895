/*
 * Lays out ten TransitionRow copies offset diagonally, alternating their scroll direction so
 * neighbouring rows move opposite ways.
 */
using UnityEngine;

public class TransitionWall : MonoBehaviour
{
  public TransitionRow RowPrefab;
  private PoolGameObjects<TransitionRow> rows;

  private Vector2 rowOffset = new Vector2(39, -10);

  void Start()
  {
    this.rows = new PoolGameObjects<TransitionRow>(RowPrefab);

    int rowCount = 10;

    TransitionRow row;
    for (int i = 0; i < rowCount; i++) 
    {
      row = rows.getItem(i);
        
      row.gameObject.SetActive(true);
      row.transform.localPosition = i * this.rowOffset;
      row.rowIndex = i % 2;
      // The row's Start uses this to place its tiles, so it has to be set before that runs.
      row.scrollDirection = ((i % 2) == 0) ? 1 : -1;  
    }
  }
}
