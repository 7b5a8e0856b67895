/*
 * Pickup with a kind and a skin renderer plus icon sprites.
 */
using UnityEngine;

public class CombatBonus : MonoBehaviour
{
	public enum Kind
	{
		HAPPY,
		SAD,
		HARU
	}

	public SpriteRenderer m_Skin;

	public Sprite[] m_Icons;

	public Kind kind { get; set; }
}
