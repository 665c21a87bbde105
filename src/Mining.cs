/*
 * Shows and hides a fixed list of mining spot objects per game place and runs the dice roll when a
 * spot is mined. Each frame, Update watches for a place change and schedules UpdateSpots.
 * UpdateSpots restores the spots saved for the new place and may reveal fresh ones. Spot
 * visibility is stored per save slot, place and spot index, so SaveSpots and LoadMiningSpots must
 * walk miningSpots in the same order. MineRoutine hides the mined spot, awards an item on a good
 * roll and saves again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Mining : MonoBehaviour {
	public List<GameObject> miningSpots;
	public List<ParticleSystem> particles;
	private string placeName;
	private string lastPlaceName;

	void Update () {
		if(GameManager.Instance.menuScreen == true) {
			miningSpots.ForEach(delegate(GameObject obj) {
				obj.SetActiveRecursively(false);
			});
		}
	
		if(GameManager.Instance.place != placeName) {
			lastPlaceName = placeName;
			placeName = GameManager.Instance.place;
			// placeName already holds the new place, so the delayed load and save use the new
			// place's keys.
			Invoke("UpdateSpots", 1.5f);
		}

		particles.ForEach(delegate(ParticleSystem obj) {
			obj.enableEmission = MasterManager.Instance.isAvailable;
		});
	}

	void UpdateSpots() {
		miningSpots.ForEach(delegate(GameObject obj) {
			obj.SetActiveRecursively(false);
		});

		Place place = GameLibrary.Instance.GetCurrentPlace();

		if(place.elements.haveMiningSpots) {
			LoadMiningSpots();

			// New spots are not revealed when arriving from "Place_Room".
			if(lastPlaceName != "Place_Room") {
				List<GameObject> emptySpots = miningSpots.FindAll(delegate(GameObject obj) {
					return !obj.active;
				});
				
				// With at least 4 hidden spots, drawing up to 4 and removing each pick keeps every
				// pick distinct.
				if(emptySpots.Count >= 4) {
					// The upper bound is exclusive, so 1 to 4 spots are revealed.
					int qtdToChoose = Random.Range(1, 5);
					for(int i = 0; i < qtdToChoose; i++) {
						int spotChoosed = Random.Range(0, emptySpots.Count);
						emptySpots[spotChoosed].SetActiveRecursively(true);
						emptySpots[spotChoosed].GetComponent<TweenColor>().enabled = true;
						emptySpots[spotChoosed].GetComponent<UISpriteAnimation>().enabled = false;
						emptySpots[spotChoosed].GetComponent<UISprite>().spriteName = emptySpots[spotChoosed].GetComponent<UISpriteAnimation>().namePrefix + "-1";
						emptySpots[spotChoosed].GetComponent<UISprite>().MakePixelPerfect();
						emptySpots.RemoveAt(spotChoosed);
					}
				}
			}
		}

		SaveSpots();
	}

	void Mine(int index) {
		if(MasterManager.Instance.isAvailable == true) {
			StartCoroutine(MineRoutine (index));
		}
	}

	IEnumerator MineRoutine(int index) {
		StartCoroutine(AnimateSound("effect_blacksmith", miningSpots[index]));
		miningSpots[index].GetComponent<GUIButton>().enabled = false;
		// This re-enables the sprite animation after 2 seconds, which UpdateSpots disabled when it
		// revealed the spot.
		StartCoroutine(Hide(miningSpots[index].GetComponent<UISpriteAnimation>()));

		// The base roll is 1 to 20. An extraMiningChance of 0.25 adds 5, so the roll becomes 6 to
		// 25.
		int dice = Random.Range(1, 21);

		dice += Mathf.RoundToInt(20*GameManager.Instance.extraMiningChance);

		yield return StartCoroutine(Helper.RollDice(dice, 6, Helper.SPBonus()));
		// The SP bonus is added only after the roll animation. A total of 6 or more succeeds.
		dice += Helper.SPBonus();

		miningSpots[index].GetComponent<GUIButton>().enabled = true;
		miningSpots[index].SetActiveRecursively(false);

		if(dice >= 6) {
			Achievement.report("knightspp.achievement.mining1");
			Achievement.report("knightspp.achievement.mining10");
			GameManager.Instance.AddItemToStash(GameLibrary.Instance.GetItem("Grindstone"));
			ChatManager.Instance.RandomChat(ChatCategory.MiningSuccess, 1.0f);
		} else {
			ChatManager.Instance.RandomChat(ChatCategory.MiningFailure, 1.0f);
		}

		SaveSpots();
	}

	IEnumerator Hide(UISpriteAnimation uisa) {
		yield return new WaitForSeconds(2);
		uisa.enabled = true;
	}

	IEnumerator AnimateSound(string name, GameObject go) {
		for(int i = 0; i < 3; i++) {
			iTween.PunchScale(go, go.transform.localScale*0.3f, 0.4f);
			MediaLibrary.Instance.PlayAudio(name);
			yield return new WaitForSeconds(0.8f);
		}
	}

	void SaveSpots() {
		int i = 0;
		foreach(GameObject go in miningSpots) {
			// Each spot is stored as "1" if active and "0" if not, under the key slot + "mining_"
			// + place + "_spot_" + index.
			Crypt.Instance.setPlayerPrefs(GameManager.Instance.currentSavedGame + "mining_" + placeName + "_spot_" + i, (go.active? "1":"0"));
			i++;
		}
	}

	void LoadMiningSpots() {
		int i = 0;
		foreach(GameObject go in miningSpots) {
			string temp = Crypt.Instance.getPlayerPrefs(GameManager.Instance.currentSavedGame + "mining_" + placeName + "_spot_" + i);
			// Any stored value other than "1" hides the spot.
			go.SetActiveRecursively(temp == "1");
			i++;
		}
	}
}
