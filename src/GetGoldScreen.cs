/*
 * Runs an in-game gold shop screen that sells packs through the Steam wallet by way of a publisher
 * web service. Enabling the screen shows a loading view, looks up the player's wallet currency,
 * then fetches the offer catalogue and writes each offer's id and price into the matching
 * ProductKey button before revealing the buttons. Choosing a pack asks the service to open a
 * transaction. Steam then raises MicroTxnAuthorizationResponse, which the screen listens to only
 * while enabled, and the order is finalized and gold granted. Error paths alert the player and
 * shut the screen through Close.
 */
using UnityEngine;
using Boomlagoon.JSON;
using HTTP;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using static Steamworks;

public class GetGoldScreen : MonoBehaviour
{
	public GameObject buttons;
	public GameObject loading;
	
	bool productsReceived = false;
	float timer = 0.0f;
	/// <summary>
	/// Key of the pack chosen in RequestSteamPurchase. It must survive until the Steam callback
	/// reaches FinalizeOrder, which reads it to decide how much gold to grant.
	/// </summary>
	string productBeingPurchased = string.Empty;
	string userCurrency = string.Empty;
	
	private void ShowButtons()
	{
		productBeingPurchased = string.Empty;
		buttons.SetActiveRecursively(true);
		loading.SetActiveRecursively(false);
	}
	
	private void ShowLoading()
	{
		buttons.SetActiveRecursively(false);
		loading.SetActiveRecursively(true);
	}
	
	private void OnEnable()
	{
		productsReceived = false;
		timer = 0.0f;
		ShowLoading();
 
		if(SteamInterface.IsAvailable)
		{
			productsReceived = true;
			// Paired with the removal in OnDisable. Without it, each re-enable would add another
			// handler, and one authorization would finalize the same order several times.
			SteamInterface.User.MicroTxnAuthorizationResponse += SteamPurchaseResponse;
			StartCoroutine(GetOffersCatalogue());
		}
		else
		{
 			Helper.Alert(Language.Get("GetGold_Title", "Interface"), Language.Get("GetGold_Device", "Interface"));
			Close();
		}
	}
	
	private void OnDisable()
	{
		if(SteamInterface.IsAvailable)
		{
			SteamInterface.User.MicroTxnAuthorizationResponse -= SteamPurchaseResponse;
		}
	}
	
	IEnumerator GetOffersCatalogue()
	{
		// Waits for the currency lookup so userCurrency is set before any price is formatted
		// below.
		yield return StartCoroutine(GetUserCurrency());
		WWW www = new WWW("http://services.publisher.example/head/offers/kopp");
		yield return www;
		
		if(!string.IsNullOrEmpty(www.error))
		{
			Helper.Alert(Language.Get("GetGold_Error_Title", "Interface"), www.error);
			Close();
		}
		else
		{
			JSONObject obj = JSONObject.Parse(www.text);

			if(obj.GetString("result") != "OK")
			{
				Helper.Alert(Language.Get("GetGold_Title", "Interface"), "Publisher Server: " + obj.GetString("errorMessage"));
                Close();
            }
			else
			{
				JSONArray offers = obj.GetArray("offers");
				
				if(offers != null && offers.Length > 0)
				{

					foreach(JSONValue value in offers)
					{
						// Passing true includes inactive buttons. Offers whose key matches no
						// button are ignored. The button's value stores the offer id, which later
						// comes back as the index argument to BuyGoldPack.
						foreach(ProductKey test in buttons.GetComponentsInChildren<ProductKey>(true))
						{
							if(value.Obj.GetString("key") == test.key)
							{
								test.button.value = (float)value.Obj.GetNumber("id");

								// Falls back to the USD price when the offer lists none in the
								// wallet currency. For example, with userCurrency "EUR" and prices
								// {"USD": 4.99}, the tag reads "USD 4.99".
								if(value.Obj.GetObject("prices").ContainsKey(userCurrency))
								{
									test.priceTag.text = userCurrency + " " + ((float)value.Obj.GetObject("prices").GetNumber(userCurrency)).ToString("0.00");
								}
								else
								{
									test.priceTag.text = "USD " + ((float)value.Obj.GetObject("prices").GetNumber("USD")).ToString("0.00");
								}
							}
						}	
					}
					
					ShowButtons();
                }
                else
                {
					Helper.Alert(Language.Get("GetGold_Title", "Interface"),"No offers available.");
                    Close();
                }
            }
        }

    }
		
	IEnumerator GetUserCurrency()
	{
		HTTP.Request request = new HTTP.Request("GET", "http://services.publisher.example/adam/steamwallet/userinfo?steamid=" + SteamInterface.User.GetSteamID().AsUInt64);
		request.SetHeader("User-Agent", "kopp");
		request.Send();

		// Polls once per frame until the request either finishes or records an exception.
		while(!request.isDone && request.exception == null)
		{
			yield return 1;
		}

		if(request.exception != null)
		{
			Debug.LogError(request.exception.ToString());
			// On any failure the currency defaults to USD, so the catalogue step always has a
			// currency to look up.
			userCurrency = "USD";
		}
		else
		{
			Debug.Log(request.response.Text);
			JSONObject obj = JSONObject.Parse(request.response.Text);

			if(obj.GetString("result") != "OK")
				userCurrency = "USD";
			else
				userCurrency = obj.GetString("currency");
		}
	}
		
	void BuyGoldPack(int index)
	{
		ShowLoading();
		StartCoroutine(RequestSteamPurchase(index));
	}

	/// <summary>
	/// Maps the offer id back to its product key. If several buttons share the id, the last one
	/// wins; if none does, the key stays empty. A successful reply only means the transaction was
	/// opened; the purchase carries on in SteamPurchaseResponse.
	/// </summary>
	private IEnumerator RequestSteamPurchase(int index)
	{
		foreach(ProductKey test in buttons.GetComponentsInChildren<ProductKey>(true))
		{
			if(test.button.value == index)
				productBeingPurchased = test.key;
		}
		
		Hashtable header = new Hashtable();
		header.Add("User-Agent", "kopp");

		string data = "steamid=" + SteamInterface.User.GetSteamID().AsUInt64;
		data += "&appid=" + SteamInterface.AppID.AsUInt32;
		data += "&language=en";
		data += "&itemcount=1";
		data += "&itemid[0]=" + index;
		data += "&description[0]=Amazing+Gold+Pack";

		WWW www = new WWW("http://services.publisher.example/adam/steamwallet/inittxn", Encoding.UTF8.GetBytes(data), header);
		yield return www;
		
		if(!string.IsNullOrEmpty(www.error))
		{
			Helper.Alert(Language.Get("GetGold_Error_Title", "Interface"), www.error);
			Close();
		}
		else
		{
			JSONObject obj = JSONObject.Parse(www.text);
			
			if(obj.GetString("result") != "OK")
			{
				Helper.Alert(Language.Get("GetGold_Title", "Interface"), "Publisher Server: " + obj.GetString("errorMessage"));
				Close();
			}
		}
	
	}
	
	void SteamPurchaseResponse(MicroTxnAuthorizationResponse purchase)
	{
		StartCoroutine(FinalizeOrder(purchase.OrderID));
	}

	IEnumerator FinalizeOrder(ulong order)
	{
		Hashtable header = new Hashtable();
		header.Add("User-Agent", "kopp");

		string data = "appid=" + SteamInterface.AppID.AsUInt32 + "&orderid=" + order;
		Debug.Log(data);
		WWW www = new WWW("http://services.publisher.example/adam/steamwallet/finalizetxn", Encoding.UTF8.GetBytes(data), header);
		yield return www;
		
		if(!string.IsNullOrEmpty(www.error))
		{
			Helper.Alert(Language.Get("GetGold_Error_Title", "Interface"), www.error);
			Close();
		}
		else
		{
			JSONObject obj = JSONObject.Parse(www.text);
			
			if(obj.GetString("result") != "OK")
			{
				Helper.Alert(Language.Get("GetGold_Title", "Interface"), "Publisher Server: " + obj.GetString("errorMessage"));
				Close();
			}
			else
			{
				Debug.Log("Finalizing Order: " + order);

				// Grants the base amount plus a rounded bonus. For example, "kopp.gold.1" with
				// goldBonusWhenBought 0.25 gives 800 + 200 = 1000. An unmatched key grants nothing
				// but still posts the chat and closes.
				if(productBeingPurchased == "kopp.gold.0")
				{
					GameManager.Instance.GainGold(300);
					GameManager.Instance.GainGold(Mathf.RoundToInt(300 * GameManager.Instance.goldBonusWhenBought));
				}
                else if(productBeingPurchased == "kopp.gold.1")
				{
					GameManager.Instance.GainGold(800);
					GameManager.Instance.GainGold(Mathf.RoundToInt(800 * GameManager.Instance.goldBonusWhenBought));
                }
                else if(productBeingPurchased == "kopp.gold.2")
				{
					GameManager.Instance.GainGold(1500);
					GameManager.Instance.GainGold(Mathf.RoundToInt(1500 * GameManager.Instance.goldBonusWhenBought));
                }
                else if(productBeingPurchased == "kopp.gold.3")
				{
					GameManager.Instance.GainGold(10000);
					GameManager.Instance.GainGold(Mathf.RoundToInt(10000 * GameManager.Instance.goldBonusWhenBought));
				}
				
				ChatManager.Instance.RandomChat(ChatCategory.BuyGold);
				
				Close();
			}
		}
	
	}
	
	/// <summary>
	/// Deactivating the whole object triggers OnDisable, which drops the Steam handler, and
	/// clearing the key keeps a stale pack from being granted on a later callback.
	/// </summary>
	private void Close()
	{
		timer = 0.0f;
		productBeingPurchased = string.Empty;
		gameObject.SetActiveRecursively(false);
	}
}
