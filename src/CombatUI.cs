/*
 * Drives the combat HUD from a Combat object that Show stores and that Update reads every frame.
 * Each frame it eases the health, momentum and special bars, counts down the running damage total,
 * toggles the challenge and modifier labels, and picks buff icons for both fighters. The other
 * public methods are one-shot calls that play animations or open panels: damage numbers, turn
 * transitions, victory, game over, and move hints that pause time. OnEnable plays a door slide and
 * hides it again after three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CombatUI : MonoBehaviour
{
	public Image m_PlayerMomentumBar;
	public Image m_PlayerSpecialBar;
	public Image m_HaruGlow;

	public Popup m_DamagePopupTemplate;
	public RectTransform m_DamagePopupContainer;

	public UICombatVictory m_CombatVictory;
	public UICombatGameOver m_CombatGameOver;

	public GameObject m_SpecialMeter;

	public Animation SlideDoorAnimation;

	public Animation m_PopupGuardBreak;
	public Animation m_TurnTransition;
	public Color m_MomentumColorPlayer;
	public Color m_MomentumColorEnemy;

	public Image m_HealthFillA;
	public Image m_HealthFillB;
	public Animation m_PlayerHealthAnimation;

	public Animation m_DamageAnimation;
	public TMP_Text m_DamageText;
	public Color m_DamageColorGrade1;
	public Color m_DamageColorGrade2;
	public Color m_DamageColorGrade3;
	public Color m_DamageColorGrade4;
	public Color m_DamageColorCritical;
	public GameObject m_DamageCritical;

	public Animation m_TurnDial;

	public List<Sprite> m_BuffSprites;

	public Image m_PlayerBuff;
	public Image m_PlayerBuff2;

	public RectTransform m_PlayerStats;

	public Color m_BuffColorRF;
	public Color m_BuffColorLastStand;
	public Color m_BuffColorSecondWind;

	public GameObject m_MoveHints;
	public TMP_Text CheatSheetIconTooltip;
	public GameObject CheatSheetIcon;
	public TMP_Text CheatHintParry;
	public TMP_Text CheatHintAttackLight;
	public TMP_Text CheatHintAttackHeavy;
	public TMP_Text CheatHintUltra;

	[Header("Challenge Mode")]
	public RectTransform challengeMode;
	public TMP_Text challengeScore;
	public TMP_Text challengeTime;

	public TMP_Text smakMod;

	public Animation smakTalkAnimation;
	public Image smakTalkWord;

	private Combat				m_Combat;
	/// <summary>
	/// Pool of popups cloned from the template, built in Awake so Reset and ShowDamage can read it.
	/// </summary>
	private PoolGameObjects<Popup>	m_DamagePopups;

	/// <summary>
	/// Last health animation played, so Update restarts it only when the chosen name changes.
	/// </summary>
	private string m_PlayerHealthAnimationName;
	/// <summary>
	/// Seconds until the cumulative damage counter hides. The three-argument ShowDamage sets it to
	/// 4 and Update counts it down.
	/// </summary>
	private float m_DamageTimeout;
	/// <summary>
	/// Running total shown by the three-argument ShowDamage. It is zeroed when the timeout reaches
	/// 0.
	/// </summary>
	private float m_DamageCumulative;

	private void Awake ()
	{
		m_DamagePopups = new PoolGameObjects<Popup>(m_DamagePopupTemplate);
	}

	private void OnEnable()
	{
		StartCoroutine(ShowDoorTransition());
	}

	private IEnumerator ShowDoorTransition()
	{
		SlideDoorAnimation.gameObject.SetActive(true);
		// Players whose object name contains "Subris" get their own door animation; all others get
		// the Tris one.
		if(combat.player.gameObject.name.Contains("Subris"))
		{
			SlideDoorAnimation.Play("slideDoorsInSubris");
		}
		else
		{
			SlideDoorAnimation.Play("slideDoorsInTris");
		}

		

		// WaitForSeconds runs on scaled time, so this wait stalls while showMoveHints holds
		// timeScale at 0.
		yield return new WaitForSeconds(3f);

		SlideDoorAnimation.gameObject.SetActive(false);
	}
	
	public void	Show (Combat combat)
	{
		// Assigned before SetActive, so the OnEnable coroutine and Update see this combat.
		m_Combat = combat;
		
		gameObject.SetActive(true);
		SetStatsVisible(true);
	}

	public Combat combat { get{ return m_Combat; } }

	public void ShowVictory(Sprite sprite)
	{
		m_CombatVictory.gameObject.SetActive(true);
		m_CombatVictory.Show(sprite);
	}

	public void SetSpecialMeterVisible(bool visible)
	{
		m_SpecialMeter.SetActive(visible);
	}

	public void ShowGameOver(bool allowMenu)
	{
		Debug.Log("GAME OVER ======================");
		m_CombatGameOver.gameObject.SetActive(true);
		m_CombatGameOver.Show(allowMenu);
	}

	public void Reset()
	{
		showMoveHints(false);
		m_PlayerBuff.gameObject.SetActive(false);
		m_PlayerBuff2.gameObject.SetActive(false);
		// Hides every pooled popup, whether active or not.
		for (int i=0; i < m_DamagePopups.items.Count; ++i)
		{
			m_DamagePopups.items[i].Hide();
		}
	}

	public void ShowDamage(Vector2 worldPosition, float damage)
	{		
		// Reuses the first inactive popup. If none is free, it asks the pool for index Count, one
		// past the current items.
		Popup popup = m_DamagePopups.items.Find(x => !x.gameObject.activeSelf);

		if (!popup)
		{
			popup = m_DamagePopups.getItem(m_DamagePopups.items.Count);
		}

		if (damage > 0)
		{
			// Positive damage is scaled for display. For example, 2 becomes 80–100 plus 0–150, so
			// 80–250. Zero or negative values are shown as they are.
			damage = damage * UnityEngine.Random.Range(40f, 50f) + UnityEngine.Random.Range(0f, 150f);
		}
		
		popup.gameObject.SetActive(true);

		// A popup uses either m_Text or Textfield, whichever is set.
		if (popup.m_Text)
		{
			popup.m_Text.text = Mathf.RoundToInt(damage).ToString();
		}
		else
		{
			popup.Textfield.text = Mathf.RoundToInt(damage).ToString();
		}
		popup.Reset();

		Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Game.Instance.m_MainCamera, worldPosition);
		Vector2 localPositionRT;
		// Converts world to screen with the main camera, then to container-local space. The null
		// camera treats the container's canvas as screen-space overlay.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_DamagePopupContainer, screenPosition, null, out localPositionRT);

		popup.m_RectTransform.anchoredPosition = localPositionRT;
	}

	public void ShowDamage(Vector2 worldPosition, float damage, bool critical)
	{
		Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Game.Instance.m_MainCamera, worldPosition);
		Vector2 localPositionRT;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_DamagePopupContainer, screenPosition, null, out localPositionRT);
		// Raises the counter 30 units above the hit, then caps y at 34 in the container.
		localPositionRT.y += 30; 
		localPositionRT.y = Mathf.Min(34, localPositionRT.y);

		m_DamageAnimation.GetComponent<RectTransform>().anchoredPosition = localPositionRT;
		m_DamageTimeout = 4;
		// Hits within the 4-second window add to one total. A zero hit adds nothing and cannot be
		// critical.
		m_DamageCumulative += damage * UnityEngine.Random.Range(40f, 50f);

		if (damage > 0)
		{
			m_DamageCumulative += UnityEngine.Random.Range(0f, 150f);
		}
		else
		{
			critical = false;
		}
		
		m_DamageText.text = Mathf.RoundToInt(m_DamageCumulative).ToString();

		// Size and colour follow the total: above 20000 gives 25 and grade 4, above 10000 gives 20
		// and grade 3, above 1000 gives 15 and grade 2, and anything else gives 8 and grade 1. For
		// example, 12000 gives 20. A critical hit changes only the colour.
		int fontSize = 8;
		Color damageColor = m_DamageColorGrade1;
		if (m_DamageCumulative > 20000)
		{
			fontSize = 25;
			damageColor = m_DamageColorGrade4;
		}
		else if (m_DamageCumulative > 10000)
		{
			fontSize = 20;
			damageColor = m_DamageColorGrade3;
		}
		else if (m_DamageCumulative > 1000)
		{
			fontSize = 15;
			damageColor = m_DamageColorGrade2;
		}


		if (critical)
		{
			damageColor = m_DamageColorCritical;
		}

		m_DamageText.fontSize = fontSize;
		m_DamageText.color = damageColor;

		m_DamageCritical.gameObject.SetActive(critical);

		if (critical)
		{
			Game.Audio.PlaySound("combat/critical");
		}

		// Stopping first restarts the pop from its first frame on every hit.
		m_DamageAnimation.Stop();
		m_DamageAnimation.Play("damagePop");
	}

	public void showMoveHints(bool show)
	{
		m_MoveHints.SetActive(show);

		// Showing hints freezes the game. Update's deltaTime-driven bars and damage timeout freeze
		// with it.
		Time.timeScale = show ? 0 : 1;

		// combatHints input state is cleared on every toggle, showing or hiding.
		Game.Input.combatHints.ClearInputState();
		if(show)
		{
			// Labels show the current binding names in lowercase and are refreshed each time the
			// hints open.
			CheatHintParry.text = Game.Input.getInputName("parry").ToLower();
			CheatHintAttackLight.text = Game.Input.getInputName("attackSmall").ToLower();
			CheatHintAttackHeavy.text = Game.Input.getInputName("attackLarge").ToLower();
			CheatHintUltra.text = Game.Input.getInputName("attackUltra").ToLower();
		}
		
	}

	public void SetCheatSheetIconVisible(bool visible)
	{
		CheatSheetIcon.SetActive(visible);
	}

	public bool moveHintsVisible
	{
		get { return m_MoveHints.activeSelf; }
	}

	public void showPopupGuardBreak()
	{
		showPopup(m_PopupGuardBreak);
	}


	public void ShowTurnTransition(bool playerTurn, bool playSound = true)
	{
		if (playSound)
		{
			Game.Audio.PlaySound("combat/turn switch");
		}

		m_TurnTransition.Play(playerTurn ? "combatTurnPlayer" : "combatTurnEnemy");

		// The dial mapping is inverted: a player turn plays "turnDialEnemy".
		m_TurnDial.Play(!playerTurn ? "turnDialPlayer" : "turnDialEnemy");
	}

	public void SetStatsVisible(bool visible)
	{
		m_PlayerStats.gameObject.SetActive(visible);
	}

	private void showPopup(Animation popup)
	{
		popup.gameObject.SetActive(true);
		popup.Play();
	}

	public void ShowSmakTalkIntro()
	{
		smakTalkAnimation.Play("smakTalkIntro");
	}

	public void ShowSmakTalkWord(Sprite sprite)
	{
		smakTalkWord.sprite = sprite;
		smakTalkAnimation.Play("smakTalkWord");
	}

	private void Update()
	{
		string healthAnimation = "playerHealthFull";
		float playerHealthRatio = m_Combat.player.hpRatio;
		CheatSheetIconTooltip.text = Game.Input.getInputName("combatHints");

		// At full health the fill amounts are left unchanged; below 1 both fills track the ratio
		// directly.
		if (playerHealthRatio < 1)
		{
			healthAnimation = "playerHealthDepleting";
			m_HealthFillA.fillAmount = playerHealthRatio;
			m_HealthFillB.fillAmount = playerHealthRatio;
		}

		if (m_PlayerHealthAnimationName != healthAnimation)
		{
			m_PlayerHealthAnimationName = healthAnimation;
			m_PlayerHealthAnimation.Play(healthAnimation);
		}

		// The bar takes the player colour during ENEMY_TURN or PLAYER_MOVE_TO_ENEMY, and the enemy
		// colour otherwise.
		m_PlayerMomentumBar.color = (m_Combat.state == Combat.State.ENEMY_TURN || m_Combat.state == Combat.State.PLAYER_MOVE_TO_ENEMY) ? m_MomentumColorPlayer : m_MomentumColorEnemy;
		// Momentum eases toward momentum/max at 0.5 fill per second. Special eases at 1 per
		// second, with 0–100 mapped into 0.007–0.993, so 50 gives 0.5.
		m_PlayerMomentumBar.fillAmount = Mathf.MoveTowards(m_PlayerMomentumBar.fillAmount, m_Combat.momentum / combat.config.playerMomentumMax, Time.deltaTime * 0.5f);
		m_PlayerSpecialBar.fillAmount = Mathf.MoveTowards(m_PlayerSpecialBar.fillAmount, Mathf.Lerp(0.007f, 0.993f, m_Combat.special / 100f), Time.deltaTime);
		m_HaruGlow.gameObject.SetActive(m_Combat.special >= 100);

		if (m_DamageTimeout > 0)
		{
			// MoveTowards lands exactly on 0, so the equality check below fires once per window.
			m_DamageTimeout = Mathf.MoveTowards(m_DamageTimeout, 0, Time.deltaTime);

			if (m_DamageTimeout == 0)
			{
				m_DamageCumulative = 0;
				m_DamageAnimation.Play("damageHide");
			}
		}

		// The object is toggled only when its state differs from the challenge flag.
		if(challengeMode.gameObject.activeSelf != m_Combat.challengeMode)
		{
			challengeMode.gameObject.SetActive(m_Combat.challengeMode);
		}

		if(!string.IsNullOrEmpty(m_Combat.enemy.SmakModName))
		{
			smakMod.text = m_Combat.enemy.SmakModName.ToUpper();
			smakMod.enabled = true;	
		}
		else
		{
			smakMod.enabled = false;
		}
		
		List<Sprite> buffSprites = new List<Sprite>();

		Sprite buffIcon = null;
		Color playerBuffColor = Color.white;

		// The enemy icon follows a priority order: knock-up shows none, then the enemy-turn states
		// show "break", then frenzy shows "rage".
		if (m_Combat.enemy.state == CombatEnemy.State.PAIN_KNOCKUP)
		{
		}
		else if (m_Combat.state == Combat.State.ENEMY_TURN || m_Combat.state == Combat.State.PLAYER_MOVE_TO_ENEMY)
		{
			buffIcon = m_BuffSprites.Find(x => x.name == "break");
		}
		else if (m_Combat.enemy.isFrenzy)
		{
			buffIcon = m_BuffSprites.Find(x => x.name == "rage");
		}

		// Player buffs are gathered only during ENEMY_TURN, in this order. Only the first two are
		// shown. Find returns null when no sprite has the name, and that null is still added.
		if(m_Combat.state == Combat.State.ENEMY_TURN && m_Combat.player.IsDepressed())
		{
			buffSprites.Add(m_BuffSprites.Find(x => x.name == "depression-b"));
		}

		if(m_Combat.state == Combat.State.ENEMY_TURN && m_Combat.player.HasAnxiety)
		{
			buffSprites.Add(m_BuffSprites.Find(x => x.name == "anxiety-a"));
		}

		if(m_Combat.state == Combat.State.ENEMY_TURN && m_Combat.player.hpRatio >= 1f)
		{
			buffSprites.Add(m_BuffSprites.Find(x => x.name == "rookies-finesse-a"));
			// Each later match overwrites the colour, so second wind beats last stand, and last
			// stand beats rookie's finesse.
			playerBuffColor = m_BuffColorRF;
		}

		if(m_Combat.state == Combat.State.ENEMY_TURN && m_Combat.player.hpRatio <= .25f)
		{
			buffSprites.Add(m_BuffSprites.Find(x => x.name == "last-stand-a"));
			playerBuffColor = m_BuffColorLastStand;
		}

		if(m_Combat.state == Combat.State.ENEMY_TURN && m_Combat.player.secondWindActive)
		{
			buffSprites.Add(m_BuffSprites.Find(x => x.name == "second-wind-a"));
			playerBuffColor = m_BuffColorSecondWind;
		}

		// Written every frame, falling back to white when no coloured buff applies.
		m_Combat.player.buffColor = playerBuffColor;

		// A dead enemy shows no icon, whatever the checks above picked.
		if (!m_Combat.enemy.alive)
		{
			buffIcon = null;
		}

		if(buffSprites.Count > 0)
		{
			m_PlayerBuff.gameObject.SetActive(true);
			m_PlayerBuff.sprite = buffSprites[0];
		}
		else
		{
			m_PlayerBuff.gameObject.SetActive(false);
		}

		if(buffSprites.Count > 1)
		{
			m_PlayerBuff2.gameObject.SetActive(true);
			m_PlayerBuff2.sprite = buffSprites[1];
		}
		else
		{
			m_PlayerBuff2.gameObject.SetActive(false);
		}

		// Skipped when the enemy has no buff image. The sprite and its visibility change only when
		// the icon differs.
		if (combat.enemy.m_Buff != null && combat.enemy.m_Buff.sprite != buffIcon)
		{
			combat.enemy.m_Buff.sprite = buffIcon;
			combat.enemy.m_Buff.gameObject.SetActive(buffIcon != null);
		}
	}
}
