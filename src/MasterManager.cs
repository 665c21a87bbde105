/*
 * Runs the main town menu for the party: it decides when the menu may be shown, opens the game's
 * panels through ScreenHelper, and handles chair clicks to add, inspect or resurrect players. A
 * single instance is exposed through Instance, which Awake sets. FixedUpdate keeps the menu
 * consistent with isAvailable every physics step, while Update and the menu buttons go through
 * ToggleMenu. Resurrection is a two-step flow: Chair stores the chair index and the cost, and
 * ResurectPlayer later reads and then clears them.
 */
using UnityEngine;

public class MasterManager : MonoBehaviour {
	private static MasterManager instance;
	public bool _isAvailable;
	public bool battleMode;
	public bool runFromBattle = false;
	public bool showPlayerSheet = false;	
	public Master master;
	public bool showMainMenu = false;
	public bool showOptionsMenu = false;
	private GameObject mainMenu;
	/// <summary>
	/// Chair index of the player awaiting resurrection, or -1 when none is pending; ResurectPlayer
	/// reads it and resets it.
	/// </summary>
	private int resurectPlayerIndex = -1;
	private int resurectCost = 0;
	public GUIButton shopScreenBtn;
	
	public static MasterManager Instance {
		get {
			 return instance; 
		}
	}
	
	void Awake() {
		instance = this;
	}
	
	/// <summary>
	/// The getter combines the stored flag with two live conditions, so it reads false while any
	/// window is open or a battle runs, even right after being set to true; the setter only stores
	/// the flag.
	/// </summary>
	public bool isAvailable{
	get{
		return _isAvailable && !ScreenHelper.Instance.isAnyWindowOpened() && !battleMode;
	}
	set{
		_isAvailable = value;
	}
	}
	
	public bool canHave5Players {
		get{
			// True when at least one goodie has the flag and is active; an empty goodie list gives
			// false.
			return GameManager.Instance.goodies.Exists(
				delegate(Goodie obj) {
				return obj.canHave5Players && obj.isActive;
			}
			);
		}
	}
	
	public bool canFight7Monsters {
		get{
			return GameManager.Instance.goodies.Exists(
				delegate(Goodie obj) {
				return obj.canFight7Monsters && obj.isActive;
			}
			);
		}
	}
	
	void Start () {
		isAvailable = true;
		showMainMenu = false;
		showPlayerSheet = true;
		ActivateShopBtn();
		// The main menu panel is looked up once here; FixedUpdate and ToggleMenu use this cached
		// object.
		mainMenu = ScreenHelper.Instance.GetScreen("Panel-Master");
	}
	
	void Update () {
		if(Input.GetKeyDown(KeyCode.Menu) || Input.GetKeyDown(KeyCode.M)) {
			ToggleMenu();
		}
	}
	
	void FixedUpdate () {
		if(battleMode && isAvailable)
			isAvailable = false;
		// Whenever the menu is unavailable, an open main menu is hidden and its flag cleared.
		if(!isAvailable && mainMenu.active) {
			mainMenu.SetActiveRecursively(false);
			showMainMenu=false;
		} 
		// With at most one player, or while the initial quest is unfinished, the menu is forced
		// open whenever it is available and no menu screen is up.
		if(GameManager.Instance.players.Count <= 1 && isAvailable && !mainMenu.active && !GameManager.Instance.menuScreen) {
			mainMenu.SetActiveRecursively(true);
		}
		if(isAvailable && GameManager.Instance.isInitialQuestNotCompleted() && isAvailable && !mainMenu.active && !GameManager.Instance.menuScreen) {
			mainMenu.SetActiveRecursively(true);
		}
			
	}
	
	/// <summary>
	/// Does nothing during the initial quest or while unavailable; otherwise flips showMainMenu and
	/// the panel's visibility together. The menu actions below call it first, which closes the menu
	/// when it is open.
	/// </summary>
	public void ToggleMenu() {
		if(GameManager.Instance.isInitialQuestNotCompleted())
			return;
		
		if(isAvailable && !showMainMenu) {
			showMainMenu = true;
			mainMenu.SetActiveRecursively(true);
		}
		else if(isAvailable && showMainMenu) {
			showMainMenu = false;
			mainMenu.SetActiveRecursively(false);
		}
	}
	
	public void Chair(int index) {
		if(GameManager.Instance.menuScreen)
			return;
		// An occupied chair shows either resurrection or the player sheet; an empty chair opens
		// the new-player screen.
		if(GameManager.Instance.players.ContainsKey(index)) {
			if(GameManager.Instance.players[index].isDead && isAvailable) {
				// Game over only when nobody is alive and the gold check fails; otherwise a
				// resurrection question is offered.
				if(GameManager.Instance.PlayersAlive() == 0 && ! GameManager.Instance.HaveEnoughGoldToResurect())
					ScreenHelper.Instance.GetScreen("Panel-GameOver").SetActiveRecursively(true);
				else {
					resurectCost = GameManager.Instance.ResurectCost(GameManager.Instance.players[index].level);
					// The passive reduces the cost by a fraction: a base cost of 200 with a
					// passive of 0.25 gives 200 - 50 = 150. Mathf.Max keeps a fraction above 1
					// from giving a negative cost.
					resurectCost = Mathf.Max(Mathf.RoundToInt(resurectCost - resurectCost * GameManager.Instance.players[index].PassiveLessResurectCost()), 0);
					resurectPlayerIndex = index;
					// The method name "ResurectPlayer" is passed by name together with this game
					// object to Helper.Question.
					Helper.Question(Language.Get("MasterManager_Ressurrect_Title","Interface"), Language.Get("MasterManager_Ressurrect","Interface") + " [F0D209]"
						+ "&" + "[000000]"+resurectCost+"?",gameObject,"ResurectPlayer",string.Empty);
				}
			}
			else if(showPlayerSheet) {
				// Equivalent to isAvailable || battleMode, so the sheet also opens during a
				// battle.
				if(isAvailable || (!isAvailable && battleMode)) {
					PlayerOptions scr = ScreenHelper.Instance.GetScreen("Panel-PlayerOptions").GetComponent<PlayerOptions>();
					scr.playerSelected = index;
					scr.gameObject.SetActiveRecursively(true);
				}
			}
			// Message
			new MessageChoosePlayer(index);
		}
		else if(isAvailable || ScreenHelper.Instance.GetScreen("Panel-Tavern").activeSelf) {
			 NewPlayerScreen scr = ScreenHelper.Instance.GetScreen("Panel-NewPlayer").GetComponent<NewPlayerScreen>();
			 scr.chairSelected = index;
			 scr.gameObject.SetActiveRecursively(true);
		}
	}
	
	/// <summary>
	/// Depends on Chair having stored the index and cost first. The pending state is cleared
	/// whether or not the gold was spent.
	/// </summary>
	public void ResurectPlayer(){
		if(GameManager.Instance.SpendGold(resurectCost)){
			GameManager.Instance.players[resurectPlayerIndex].isDead = false;
			GameManager.Instance.players[resurectPlayerIndex].Heal(1);
			SaveManager.Instance.SaveCharacters();
		}
		else
			Helper.AlertGetMoreGold(Language.Get("OutOfGold","Interface"),"Rare are the days that necromancers did their work for free.");
		resurectPlayerIndex = -1;
		resurectCost = 0;
	}
	
	public void Battle () {
		ToggleMenu();
		GameObject scr = ScreenHelper.Instance.GetScreen("Panel-Battle");
		scr.SetActiveRecursively(true);
	}
	
	public void Rest () {
		ToggleMenu();
		RestScreen scr = ScreenHelper.Instance.GetScreen("Panel-Rest").GetComponent<RestScreen>();
		scr.gameObject.SetActiveRecursively(true);
	}
	
	public void Inn () {
		ToggleMenu();
		RestScreen scr = ScreenHelper.Instance.GetScreen("Panel-Rest").GetComponent<RestScreen>();
		scr.gameObject.SetActiveRecursively(true);
	}
	
	public void Blacksmith () {
		ToggleMenu();
		GameObject scr = ScreenHelper.Instance.GetScreen("Panel-Blacksmith");
		scr.SetActiveRecursively(true);
	}
	
	public void Enchanter () {
		ToggleMenu();
		GameObject scr = ScreenHelper.Instance.GetScreen("Panel-Enchanter");
		scr.SetActiveRecursively(true);
	}
	
	public void Map () {
		ToggleMenu();
		GameObject scr = ScreenHelper.Instance.GetScreen("Panel-Map");
		scr.SetActiveRecursively(true);
	}
	
	public void Dungeon () {
		ToggleMenu();
		GameObject scr = ScreenHelper.Instance.GetScreen("Panel-Dungeon");
		scr.SetActiveRecursively(true);
	}
	
	public void ResetPlayers () {
		ToggleMenu();
		ScreenHelper.Instance.GetScreen("Panel-ResetPlayers").SetActiveRecursively(true);
	}
	
	/// <summary>
	/// Unlike most actions here, it opens its panel without calling ToggleMenu.
	/// </summary>
	public void RedeemCode () {
		GameObject scr = ScreenHelper.Instance.GetScreen("Panel-RedeemCode");
		scr.SetActiveRecursively(true);
	}
	
	public void Stash () {
		ToggleMenu();
		PlayerOptions scr = ScreenHelper.Instance.GetScreen("Panel-PlayerOptions").GetComponent<PlayerOptions>();
		// The player comes from Helper.GetNextPlayer, called with -1; the panel then opens on tab
		// 0.
		scr.playerSelected = Helper.GetNextPlayer(-1, true);
		scr.gameObject.SetActiveRecursively(true);
		scr.OpenTab(0);
	}
	
	public void GetMoreGold () {
		if(!battleMode)
		{
			GameObject scr = ScreenHelper.Instance.GetScreen("Panel-GetGold");
			// Toggles the panel's visibility; it does nothing in battle mode.
			scr.SetActiveRecursively(!scr.active);
		}
	}
	
	public void Shop () {
		// Anti OnClick and Survey screen bug
			if(!isAvailable && !GameManager.Instance.menuScreen)
				return;
			
		// The game is exited before the shop panel is opened or sent "Close".
		GameManager.Instance.ExitGame(true);

		if(!ScreenHelper.Instance.GetScreen("Panel-Shop").active)
			ScreenHelper.Instance.GetScreen("Panel-Shop").SetActiveRecursively(true);
		else
			ScreenHelper.Instance.GetScreen("Panel-Shop").SendMessage("Close");
		
		
		// The shop button's collider is turned off for 1.5 seconds; ActivateShopBtn turns it back
		// on through Invoke. Start calls it too, so the button begins enabled.
		shopScreenBtn.collider.enabled = false;
		Invoke("ActivateShopBtn",1.5f);
	}
	
	public void ActivateShopBtn(){
		shopScreenBtn.collider.enabled = true;
	}
	
	public void Quest () {
		ToggleMenu();
		if(GameManager.Instance.currentQuest != null){
			ScreenHelper.Instance.GetScreen("Panel-Quest").SetActiveRecursively(true);
		} else {
			ScreenHelper.Instance.GetScreen("Panel-QuestCreate").SetActiveRecursively(true);
		}
	}
	
	public void AbandonQuest () {
		// For a follow-up quest, each earlier quest in the previousQuest chain is removed from the
		// completed list. The current quest is then destroyed and cleared, and both quest saves
		// are written.
		if(GameManager.Instance.currentQuest.isFollowUp){
			for(Quest tmpQuest=GameManager.Instance.currentQuest.previousQuest; tmpQuest!=null; tmpQuest=tmpQuest.previousQuest)
				GameManager.Instance.RemoveQuestCompleted(tmpQuest.name);
		}
		Destroy(GameManager.Instance.currentQuest.gameObject);
		GameManager.Instance.currentQuest = null;
		SaveManager.Instance.SaveQuests();
		SaveManager.Instance.SaveQuestsCompleted();
	}
	
	public void System () {
		ToggleMenu();
		ScreenHelper.Instance.GetScreen("Panel-System").SetActiveRecursively(true);
	}
	
	public void Tavern () {
		ToggleMenu();
		ScreenHelper.Instance.GetScreen("Panel-Tavern").SetActiveRecursively(true);
	}
	
	public void SaveAndExit() {
		ScreenHelper.Instance.GetScreen("Panel-System").SetActiveRecursively(false);
		GameManager.Instance.ExitGame();
	}
	
	public void AnimateMasterSprite( bool b )
	{
		// Uses the first active scene goodie named "DungeonMaster".
		GameObject masterGO = GameManager.Instance.sceneGoodies.Find(delegate(GameObject obj) {
			return obj.active && obj.name == "DungeonMaster";
		}
		);
		masterGO.GetComponentInChildren<UISpriteAnimation>().enabled = b;
		// Resets the sprite to frame namePrefix + "1" whether the animation is being turned on or
		// off.
		masterGO.GetComponentInChildren<UISprite>().spriteName = masterGO.GetComponentInChildren<UISpriteAnimation>().namePrefix+"1";
	}
}
