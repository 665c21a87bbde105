/*
 * Animates the game-over banner when enabled and offers two ways out: buying gold, or a confirmed
 * continue that revives and saves every player before closing.
 */
using UnityEngine;

public class GameOverScreen : MonoBehaviour
{

    public GameObject gameover;

    void OnEnable()
    {

        gameover.transform.localScale = new Vector3(270, 70, 1);

        iTween.PunchScale(gameover, gameover.transform.localScale / 2, 1);

        // The loop scales the banner between 270 by 70 and 324 by 84, taking 50 seconds each way.
        iTween.ScaleTo(gameover, iTween.Hash("scale", gameover.transform.localScale * 1.2f, "time", 50f, "delay", 0.5f, "looptype", iTween.LoopType.pingPong));
    }

    void Continue()
    {
        Helper.Question(Language.Get("GameOver_Continue_Title", "Interface"), Language.Get("GameOver_Continue", "Interface"), gameObject, "ConfirmContinue", string.Empty);
    }

    void ConfirmContinue()
    {
        // Each player is revived, with experienceTarget reset to zero and Heal(1), before the
        // characters are saved.
        foreach (Character player in GameManager.Instance.players.Values)
        {
            player.experienceTarget = 0;
            player.isDead = false;
            player.Heal(1);
        }

        SaveManager.Instance.SaveCharacters();
        // Only when isInitialQuestNotCompleted returns false is the place moved to the campaign's
        // game-over place.
        if (!GameManager.Instance.isInitialQuestNotCompleted())
        {

            GameManager.Instance.place = GameManager.Instance.currentCampaign.gameOverPlace;
        }
        SaveManager.Instance.SaveGameStats();
        Close();
        Achievement.report("knightspp.achievement.gameover");
    }

    void Close()
    {
        gameObject.SetActiveRecursively(false);
    }

    void BuyGold()
    {
        ScreenHelper.Instance.GetScreen("Panel-GetGold").SetActiveRecursively(true);
        Close();
    }
}
