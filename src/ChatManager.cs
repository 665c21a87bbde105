/*
 * Queues chat lines and shows them one at a time as speech balloons, drawing the lines from
 * localized text that is loaded per category at start. RandomChat picks a single line from a
 * category by chance, while AddChat enqueues a scripted sequence tied to a callback object. Both
 * start the InstantiateBaloon coroutine only when no balloon is already showing. That coroutine
 * builds a balloon for the speaker and holds it for a fixed time or until GoToNextChat is called.
 * It then notifies the callback object, destroys the balloon and restarts itself for the next
 * queued chat, while Update mirrors isCoroutineRunning into MasterManager every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so Instance stays null until a ChatManager has awoken.
    /// </summary>
    private static ChatManager instance;

    public
    Dictionary<ChatCategory, List<Chat>> chatMap;
    
    /// <summary>
    /// Receives ChatUpdated after each scripted balloon, and its Quest component has ChatEnded
    /// started when the sequence finishes; each AddChat call replaces it.
    /// </summary>
    GameObject callbackObj;
    /// <summary>
    /// Countdown of scripted balloons still to show; AddChat sets it to the list length and each
    /// scripted balloon decrements it after notifying.
    /// </summary>
    int callbackTime;
    /// <summary>
    /// Pending chats; the running coroutine dequeues the next one only after its own balloon is
    /// destroyed.
    /// </summary>
    Queue<Chat> chatQueue;
    /// <summary>
    /// Seat position of the last player who spoke, used so a randomly chosen speaker is not the
    /// same player twice in a row.
    /// </summary>
    int lastPlayerThatTalked;
    /// <summary>
    /// Set by GoToNextChat and cleared before each scripted balloon starts waiting on it.
    /// </summary>
    bool goToNextChat;

    /// <summary>
    /// True while a balloon is on screen; AddChat and RandomChat check it so that only one balloon
    /// coroutine runs at a time.
    /// </summary>
    public bool isCoroutineRunning;

    public static ChatManager Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        chatQueue = new Queue<Chat>();
        // Every category gets an empty list first, so the loop below can fill it and RandomChat
        // finds the key even when no text exists.
        chatMap = new Dictionary<ChatCategory, List<Chat>>();
        
        chatMap.Add(ChatCategory.BattleEnded, new List<Chat>());
        chatMap.Add(ChatCategory.BattleIsHard, new List<Chat>());
        chatMap.Add(ChatCategory.BattlePeaceOfCake, new List<Chat>());
        chatMap.Add(ChatCategory.Critical, new List<Chat>());
        chatMap.Add(ChatCategory.HPLow, new List<Chat>());
        chatMap.Add(ChatCategory.LevelUp, new List<Chat>());
        chatMap.Add(ChatCategory.NewPlace, new List<Chat>());
        chatMap.Add(ChatCategory.OldPlace, new List<Chat>());
        chatMap.Add(ChatCategory.TooRested, new List<Chat>());
        chatMap.Add(ChatCategory.TooTired, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonTrap, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonTrapFire, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonTrapPoison, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonTrapDisarm, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonTreasure, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonMonster, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonMonsterElite, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonBoss, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonKey, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonVendor, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonHeal, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonSuccess, new List<Chat>());
        chatMap.Add(ChatCategory.DungeonFailure, new List<Chat>());
        chatMap.Add(ChatCategory.BuyGold, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Badboy, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Berverly, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Betu, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Boy, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Chewbacca, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Et, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Grandma, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Gui, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Hipster, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Hugo, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Hynx, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Motoboy, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Nerd, new List<Chat>());
        chatMap.Add(ChatCategory.Player_OfficeMan, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Ramona, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Rocker, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Ronald, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Saul, new List<Chat>());
        chatMap.Add(ChatCategory.Player_Teacher, new List<Chat>());
        chatMap.Add(ChatCategory.DeletePlayer, new List<Chat>());
        chatMap.Add(ChatCategory.TableChangedPosition, new List<Chat>());
        chatMap.Add(ChatCategory.TablePlayersModified, new List<Chat>());
        chatMap.Add(ChatCategory.ExitEnchanterAfterBuying, new List<Chat>());
        chatMap.Add(ChatCategory.Master_Cientist, new List<Chat>());
        chatMap.Add(ChatCategory.Master_ComicsGuy, new List<Chat>());
        chatMap.Add(ChatCategory.Master_Dungeon, new List<Chat>());
        chatMap.Add(ChatCategory.Master_KarateRat, new List<Chat>());
        chatMap.Add(ChatCategory.Master_Yoga, new List<Chat>());
        chatMap.Add(ChatCategory.IncreaseMusic, new List<Chat>());
        chatMap.Add(ChatCategory.DecreaseMusic, new List<Chat>());
        chatMap.Add(ChatCategory.OffMusic, new List<Chat>());
        chatMap.Add(ChatCategory.IncreaseAudio, new List<Chat>());
        chatMap.Add(ChatCategory.DecreaseAudio, new List<Chat>());
        chatMap.Add(ChatCategory.OffAudio, new List<Chat>());
        chatMap.Add(ChatCategory.NotPlayingForLongTime, new List<Chat>());
        chatMap.Add(ChatCategory.RunFromBattleSuccess, new List<Chat>());
        chatMap.Add(ChatCategory.RunFromBattleFailure, new List<Chat>());
        chatMap.Add(ChatCategory.MiningSuccess, new List<Chat>());
        chatMap.Add(ChatCategory.MiningFailure, new List<Chat>());
        // Lines are read from numbered keys starting at 1, such as Chat_LevelUp_1 and
        // Chat_LevelUp_2, until a lookup contains MISSING LANG, so a gap in the numbering ends the
        // category early.
        foreach (KeyValuePair<ChatCategory, List<Chat>> kvp in chatMap)
        {
            int cnt = 1;
            string lang = Language.Get("Chat_" + kvp.Key.ToString() + "_" + cnt, "Chat");
            while (!lang.Contains("MISSING LANG"))
            {
                Chat chat = new Chat();
                chat.text = lang;
                chat.category = kvp.Key;
                // The same key is read again under LanguageCode.AA, where the value "Player" marks
                // a player line and anything else a master line; the previous language is then
                // restored for the next lookup.
                LanguageCode lc = Language.CurrentLanguage();
                Language.SwitchLanguage(LanguageCode.AA);
                string who = Language.Get("Chat_" + kvp.Key.ToString() + "_" + cnt, "Chat");
                chat.speaker = who == "Player" ? Speaker.Player : Speaker.Master;
                Language.SwitchLanguage(lc);
                chatMap[kvp.Key].Add(chat);
                cnt++;
                lang = Language.Get("Chat_" + kvp.Key.ToString() + "_" + cnt, "Chat");
            }
        }
    }

    void Update()
    {
        // Runs every frame, so MasterManager follows the balloon state with at most one frame of
        // delay.
        MasterManager.Instance._isAvailable = !isCoroutineRunning;
    }

    /// <summary>
    /// Each chat is marked as scripted with index -1, so any player may speak it. With three chats,
    /// ChatUpdated receives 3, 2 and then 1 before ChatEnded runs. If a balloon is already showing,
    /// these chats wait behind the ones queued earlier.
    /// </summary>
    public void AddChat(List<Chat> chats, GameObject callbackObj)
    {
        chats.ForEach(obj => { obj.index = -1; chatQueue.Enqueue(obj); obj.callbackType = true; });
        this.callbackObj = callbackObj;
        this.callbackTime = chats.Count;
        if (!isCoroutineRunning)
            StartCoroutine(InstantiateBaloon(chatQueue.Dequeue()));
    }

    public void RandomChat(ChatCategory category, float probability = 1f)
    {
        // An index of -1 leaves the choice of speaking player to InstantiateBaloon.
        RandomChat(category, probability, -1);
    }

    /// <summary>
    /// Returns quietly when the category has no lines. The roll is a float from 0 to 1, so a
    /// probability of 0.25 passes about a quarter of the time and 0 never does. The chosen Chat is
    /// the shared instance stored in chatMap, so its index is overwritten there, and a line that is
    /// already queued is not added again.
    /// </summary>
    public void RandomChat(ChatCategory category, float probability, int index)
    {
        if (!chatMap.ContainsKey(category) || chatMap[category].Count == 0)
            return;

        if (Random.Range(0.0f, 1.0f) < probability)
        {
            Chat chat = chatMap[category][Random.Range(0, chatMap[category].Count)];
            chat.index = index;
            if (!chatQueue.Contains(chat))
            {
                chatQueue.Enqueue(chat);
                if (!isCoroutineRunning)
                    StartCoroutine(InstantiateBaloon(chatQueue.Dequeue()));
            }
        }
    }

    /// <summary>
    /// Only affects scripted balloons, which wait in a loop for this flag; timed balloons ignore
    /// it.
    /// </summary>
    public void GoToNextChat() { goToNextChat = true; }

    /// <summary>
    /// Shows one chat, holds it, cleans up and then chains to the next queued chat, draining the
    /// queue one balloon at a time.
    /// </summary>
    IEnumerator InstantiateBaloon(Chat chat)
    {
        MasterManager.Instance.AnimateMasterSprite(false);

        // Scripted chats mark MasterManager unavailable and deactivate every Window under
        // ScreenHelper while they show.
        if (chat.callbackType)
        {
            MasterManager.Instance.isAvailable = false;
            foreach (Window w in ScreenHelper.Instance.GetComponentsInChildren<Window>())
            {
                w.gameObject.SetActiveRecursively(false);
            }
        }

        this.isCoroutineRunning = true;
        GameObject baloon;
        // NPC speakers get the left or right NPC balloon prefab, showing the chat's NPCSprite at
        // pixel-perfect size.
        if (chat.speaker == Speaker.NPCLeft || chat.speaker == Speaker.NPCRight)
        {
            baloon = (GameObject)Instantiate(chat.speaker == Speaker.NPCLeft ? MediaLibrary.Instance.panelChatBaloonNPCLeft : MediaLibrary.Instance.panelChatBaloonNPCRight);
            ChatBaloonNPC cbn = baloon.GetComponent<ChatBaloonNPC>();
            cbn.textLabel.text = chat.Text;
            cbn.sprite.spriteName = chat.NPCSprite;
            cbn.sprite.MakePixelPerfect();
            cbn.showNextButton = chat.callbackType;
        }
        else
        {
            baloon = (GameObject)Instantiate(MediaLibrary.Instance.panelChatBaloon);
            ChatBaloon cb = baloon.GetComponent<ChatBaloon>();
            cb.textLabel.text = chat.Text;
            cb.showNextButton = chat.callbackType;
            // Master lines, and every non-NPC line while GameManager.menuScreen is set, point at
            // the origin with no player index and animate the master sprite.
            if (chat.speaker == Speaker.Master || GameManager.Instance.menuScreen)
            {
                cb.target = Vector3.zero;
                cb.playerIndex = -1;

                MasterManager.Instance.AnimateMasterSprite(true);
            }
            else if (chat.speaker == Speaker.Monster)
            {
                // Picks a random occupied monster position, or slot 0 when there are no monsters;
                // x comes from that slot and y is fixed at 267.
                List<int> available = new List<int>();
                foreach (Character c in GameManager.Instance.monsters.Values)
                {
                    available.Add(c.position);
                }
                int index = available.Count > 0 ? available[Random.Range(0, available.Count)] : 0;
                cb.target = new Vector3(GameManager.Instance.monsterSlots[index].transform.position.x, 267, 0);
                cb.playerIndex = -1;
            }
            else if (chat.speaker == Speaker.Player)
            {
                // Keeps chat.index when it names a present player. Otherwise it picks a random
                // player position and steps with Helper.GetNextPlayer until it differs from
                // lastPlayerThatTalked, then aims 0.5 units above that player.
                int index = chat.index;
                if (chat.index == -1 || !GameManager.Instance.players.ContainsKey(index))
                {
                    List<int> available = new List<int>();
                    foreach (Character c in GameManager.Instance.players.Values)
                    {
                        available.Add(c.position);
                    }
                    index = available[Random.Range(0, available.Count)];
                    while (index == lastPlayerThatTalked)
                    {
                        index = Helper.GetNextPlayer(index, true);
                    }
                }
                lastPlayerThatTalked = index;
                cb.target = GameManager.Instance.players[index].transform.position + new Vector3(0, 0.5f, 0);
                cb.playerIndex = index;
            }
        }
        // Parenting to ScreenHelper and resetting the local position and scale places the balloon
        // in screen space whatever the prefab's transform was.
        baloon.transform.parent = ScreenHelper.Instance.transform;
        baloon.transform.localPosition = Vector3.zero;
        baloon.transform.localScale = Vector3.one;
        // Scripted balloons wait one frame at a time for GoToNextChat; clearing the flag first
        // keeps an earlier call from skipping this balloon.
        if (chat.callbackType)
        {
            goToNextChat = false;
            while (!goToNextChat)
                yield return 1;
            ScreenHelper.Instance.GetScreen("Panel-GoToNextChat").SetActiveRecursively(false);
        }
        else
        {
            // Timed balloons last 1.5 s, plus 0.7 s for text longer than 25 characters, so a
            // 30-character line stays for 2.2 s.
            yield return new WaitForSeconds(1.5f);
            if (chat.text.Length > 25)
                yield return new WaitForSeconds(0.7f);
        }
        // ChatUpdated receives the countdown before it is decremented.
        if (chat.callbackType)
        {
            if (callbackObj != null)
            {
                callbackObj.SendMessage("ChatUpdated", callbackTime);
            }
            callbackTime--;
            MasterManager.Instance.isAvailable = true;
        }
        // When the countdown reaches 0, the callback's Quest.ChatEnded coroutine starts and
        // callbackTime resets to the number of chats still queued.
        if (chat.callbackType && callbackTime == 0)
        {
            if (callbackObj != null)
            {
                StartCoroutine(callbackObj.GetComponent<Quest>().ChatEnded());
            }
            callbackTime = chatQueue.Count;
        }
        Destroy(baloon);
        // Cleared before the chained start so the next coroutine can set it again for its own
        // balloon.
        this.isCoroutineRunning = false;
        if (chatQueue.Count > 0)
            StartCoroutine(InstantiateBaloon(chatQueue.Dequeue()));

        MasterManager.Instance.AnimateMasterSprite(false);
    }
}
