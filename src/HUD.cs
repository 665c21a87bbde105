/*
 * Caches the NGUI widgets of each player, experience and monster panel once in Start, then on
 * every FixedUpdate copies state from GameManager players and monsters into them and toggles their
 * visibility. Player panels, experience panels and the cached widget lists run in parallel, so
 * index i is always the player key i. Monster panels 0 to 6 follow monster keys 0 to 6, and panel
 * 7 is a boss panel that replaces them when monster 0 is elite and keys 1 and 2 are absent. Most
 * toggles are guarded by an active check so a panel is only switched when its state changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HUD : MonoBehaviour
{
	/// <summary>
	/// One panel per player slot, at least five, each needing children named Background,
	/// Slider-Health, Slider-Mana, Dead and LevelUp for Start to find.
	/// </summary>
	public List<GameObject> playersHUD = null;
	List<UISprite> playersBg = null;
	List<UILabel> playersLevel = null;
	List<UISlider> playersHealth = null;
	List<UISlider> playersMana = null;
	List<GameObject> playersDead = null;
	List<GameObject> playersLevelUp = null;
	
	/// <summary>
	/// Shown only while a player's experience differs from experienceTarget.
	/// </summary>
	public List<GameObject> experiencePlayersHUD = null;
	List<UISlider> experienceBars = null;
	
	/// <summary>
	/// Indices 0 to 6 are regular monster slots and index 7 is the boss panel, so eight entries are
	/// read in battle mode.
	/// </summary>
	public List<GameObject> monstersHUD = null;
	List<UISlider> monstersHealth = null;
	/// <summary>
	/// Second bar per monster, fed from hpTarget while the first bar shows hp.
	/// </summary>
	List<UISlider> monstersHealthCurrent = null;
		
	void Start()
	{
		playersLevel = new List<UILabel>();
		playersHealth = new List<UISlider>();
		playersMana = new List<UISlider>();
		playersBg = new List<UISprite>();
		playersDead = new List<GameObject>();
		playersLevelUp = new List<GameObject>();
		
		foreach (GameObject hud in playersHUD)
		{
			playersBg.Add(hud.transform.FindChild("Background").GetComponent<UISprite>());
			// Takes the first UILabel found under the panel, so the level label must be the first
			// label in its hierarchy.
			playersLevel.Add(hud.GetComponentInChildren<UILabel>());
			playersHealth.Add(hud.transform.FindChild("Slider-Health").GetComponent<UISlider>());
			playersMana.Add(hud.transform.FindChild("Slider-Mana").GetComponent<UISlider>());
			playersDead.Add(hud.transform.FindChild("Dead").gameObject);
			playersLevelUp.Add(hud.transform.FindChild("LevelUp").gameObject);
		}

		experienceBars = new List<UISlider>();
		
		foreach (GameObject hud in experiencePlayersHUD)
		{
			experienceBars.Add(hud.GetComponentInChildren<UISlider>());
			// Hidden from the start; FixedUpdate shows it once experience starts moving.
			hud.SetActiveRecursively(false);
		}
		
		monstersHealth = new List<UISlider>();
		monstersHealthCurrent = new List<UISlider>();
		
		foreach (GameObject hud in monstersHUD)
		{
			monstersHealth.Add(hud.transform.FindChild("Slider-Health").GetComponent<UISlider>());
			monstersHealthCurrent.Add(hud.transform.FindChild("Slider-HealthCurrent").GetComponent<UISlider>());
		}
	}
	
	void FixedUpdate()
	{		
		// Player keys 0 to 4 map directly onto panel indices.
		for(int i = 0; i < 5; i++)
		{
			if(GameManager.Instance.players.ContainsKey(i))
			{
				//show hud
				if(!playersHUD[i].active)
				{
					playersHUD[i].SetActiveRecursively(true);
				}
				
				// Also repaints when the Dead marker is already on but the health bar is still
				// visible, as happens when deathMark turned the marker on before the death.
				if(GameManager.Instance.players[i].isDead && (!playersDead[i].active || playersHealth[i].gameObject.active))
				{
					playersDead[i].SetActiveRecursively(true);
					playersHealth[i].gameObject.SetActiveRecursively(false);
					playersMana[i].gameObject.SetActiveRecursively(false);
					playersLevelUp[i].SetActiveRecursively(false);
					
					// Grey background marks a dead player and stays, because the colour code below
					// runs only for living players.
					playersBg[i].color = new Color(0.7f, 0.7f, 0.7f);
				}
				else if(!GameManager.Instance.players[i].isDead && playersDead[i].active)
				{
					playersDead[i].SetActiveRecursively(false);
					playersHealth[i].gameObject.SetActiveRecursively(true);
					playersMana[i].gameObject.SetActiveRecursively(true);
					
					playersBg[i].color = new Color(1, 1, 1);
				}
				
				// deathMark shows the Dead marker while the player is still alive.
				if(GameManager.Instance.players[i].deathMark && !playersDead[i].active)
				{
					playersDead[i].SetActiveRecursively(true);
				}
				
				//update level
				playersLevel[i].text = "Lv." + GameManager.Instance.players[i].level;
				
				// Level-up notice, turn colour, bars and experience are left untouched while the
				// player is dead.
				if(!GameManager.Instance.players[i].isDead)
				{
					if(GameManager.Instance.players[i].levelUpNotice && !playersLevelUp[i].active)
					{
						playersLevelUp[i].SetActiveRecursively(true);
					}
					else if(!GameManager.Instance.players[i].levelUpNotice && playersLevelUp[i].active)
					{
						playersLevelUp[i].SetActiveRecursively(false);
					}
					
					if(GameManager.Instance.players[i].myTurn)
					{
						// Yellow tint for the player whose turn it is.
						playersBg[i].color = new Color(1.0f, 0.9254902f, 0.35686275f);
					}
					else
					{
						playersBg[i].color = new Color(1, 1, 1);
					}
					
					//update bars
					playersHealth[i].sliderValue = (float)GameManager.Instance.players[i].hp / GameManager.Instance.players[i].maxHP;
					playersHealth[i].ForceUpdate();
					playersMana[i].sliderValue = (float)GameManager.Instance.players[i].mp / GameManager.Instance.players[i].maxMP;
					playersMana[i].ForceUpdate();
					
					if(GameManager.Instance.players[i].experience != GameManager.Instance.players[i].experienceTarget)
					{
						if(!experiencePlayersHUD[i].active)
						{
							experiencePlayersHUD[i].SetActiveRecursively(true);
						}
						// Fill is experience over the amount needed at the current level, capped
						// at 1: 150 of 100 shows a full bar.
						experienceBars[i].sliderValue = Mathf.Min((float)GameManager.Instance.players[i].experience / Helper.ExpToNextLevel(GameManager.Instance.players[i].level), 1);
					}
					else if(experiencePlayersHUD[i].active)
					{
						// When experience reaches its target the panel stays visible and is hidden
						// two seconds later by DeactivateExperienceBars.
						StartCoroutine(DeactivateExperienceBars(i));
					}
				}
			}
			else if(playersHUD[i].active)
			{
				playersHUD[i].SetActiveRecursively(false);
			}
		}
		
		// Outside battle every monster panel, the boss panel included, is hidden.
		if(!MasterManager.Instance.battleMode)
		{
			monstersHUD.ForEach(go => go.SetActiveRecursively(false));
		}
		else if(MasterManager.Instance.battleMode)
		{
			//boss battle, elite only
			if(GameManager.Instance.monsters.ContainsKey(0) && GameManager.Instance.monsters[0].isElite && !GameManager.Instance.monsters.ContainsKey(1) && !GameManager.Instance.monsters.ContainsKey(2))
			{
				//disable the regular monster slots
				for(int i = 0; i < 7; i++)
				{
					if(monstersHUD[i].active)
						monstersHUD[i].SetActiveRecursively(false);
				}
				
				//enable boss HUD
				if(!GameManager.Instance.monsters[0].isDead && !monstersHUD[7].active)
				{
					monstersHUD[7].SetActiveRecursively(true);
				}
				else if(GameManager.Instance.monsters[0].hp <= 0 && monstersHUD[7].active)
				{
					monstersHUD[7].SetActiveRecursively(false);
				}
				
				//update boss bar
				monstersHealth[7].sliderValue = (float)GameManager.Instance.monsters[0].hp / GameManager.Instance.monsters[0].maxHP;
				monstersHealth[7].ForceUpdate();
				monstersHealthCurrent[7].sliderValue = (float)GameManager.Instance.monsters[0].hpTarget / GameManager.Instance.monsters[0].maxHP;
				monstersHealthCurrent[7].ForceUpdate();
				
				// Keys 3 to 6 still get regular panels in the boss layout; key 0 uses panel 7 and
				// keys 1 and 2 are known to be absent.
				for(int i = 3; i < 7; i++)
				{	
					if(GameManager.Instance.monsters.ContainsKey(i))
					{
						if(GameManager.Instance.monsters[i].hp <= 0)
						{
							monstersHUD[i].SetActiveRecursively(false);
						}
						else
						{
							if(!monstersHUD[i].active)
							{
								monstersHUD[i].SetActiveRecursively(true);
								// The sprite is chosen only when the panel is switched on:
								// button_money for elites, button otherwise.
								monstersHUD[i].GetComponentInChildren<UISlicedSprite>().spriteName = GameManager.Instance.monsters[i].isElite ? "button_money" : "button";
							}
                
							//update bars
       						monstersHealth[i].sliderValue = (float)GameManager.Instance.monsters[i].hp / GameManager.Instance.monsters[i].maxHP;
							monstersHealth[i].ForceUpdate();
							monstersHealthCurrent[i].sliderValue = (float)GameManager.Instance.monsters[i].hpTarget / GameManager.Instance.monsters[i].maxHP;
							monstersHealthCurrent[i].ForceUpdate();
						}
					}
					else
					{
						monstersHUD[i].SetActiveRecursively(false);
					}
				}
			}
			else
			{	
				// Regular layout: each key 0 to 6 gets its own panel, hidden when the key is
				// missing or its hp is 0 or less.
				for(int i = 0; i < 7; i++)
				{	
					if(GameManager.Instance.monsters.ContainsKey(i))
					{
						if(GameManager.Instance.monsters[i].hp <= 0)
						{
							monstersHUD[i].SetActiveRecursively(false);
						}
						else
						{
							if(!monstersHUD[i].active)
							{
								monstersHUD[i].SetActiveRecursively(true);
								monstersHUD[i].GetComponentInChildren<UISlicedSprite>().spriteName = GameManager.Instance.monsters[i].isElite ? "button_money" : "button";
							}
                
							//update bars
       						monstersHealth[i].sliderValue = (float)GameManager.Instance.monsters[i].hp / GameManager.Instance.monsters[i].maxHP;
							monstersHealth[i].ForceUpdate();
							monstersHealthCurrent[i].sliderValue = (float)GameManager.Instance.monsters[i].hpTarget / GameManager.Instance.monsters[i].maxHP;
							monstersHealthCurrent[i].ForceUpdate();
						}
					}
					else
					{
						monstersHUD[i].SetActiveRecursively(false);
					}
				}
				
				//just in case battle group changed types between elite an non elite while playing
				if(monstersHUD[7].active)
				{
					monstersHUD[7].SetActiveRecursively(false);
				}
			}
			
			// Non-elite panels then show button_money on their monster's turn, the same sprite
			// elites keep for the whole fight.
			for(int i = 0; i < 7; i++)
			{
				if(GameManager.Instance.monsters.ContainsKey(i) && !GameManager.Instance.monsters[i].isElite && monstersHUD[i].active)
				{
					monstersHUD[i].GetComponentInChildren<UISlicedSprite>().spriteName = GameManager.Instance.monsters[i].myTurn ? "button_money" : "button";
				}
			}			
		}	
	}	
	
	private IEnumerator DeactivateExperienceBars(int index)
	{
		//wait 2 seconds, to allow the display to work properly before going back unactive.
		yield return new WaitForSeconds(2);

		experiencePlayersHUD[index].SetActiveRecursively(false);
	}
}
