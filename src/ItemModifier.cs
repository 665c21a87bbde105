using UnityEngine;
 
/// <summary>
/// Adds effects to items
/// </summary>
public class ItemModifier : MonoBehaviour
{
	public float attack;
	public float hp;
	public float mp;
	
	public float heal;
	public float recoverMana;
	
	public float aggro;			// battle
	public float initiative;	// battle
	public float critical;
	
	public float hpSteal;
	public float mpSteal;

	public float resistPhysical;
	public float resistMagical;
	public float resistNature;
	public float resistDivine;
	
	public float extraXP;
	public float extraPotionEffect;	// potion, life, mana and action
	public float extraGold;
	public float increaseItemFind;
	
	public int lucky;
	
	/// <summary>
	/// Caching of modifier name
	/// </summary>
	public string modifierName
	{
		get
		{
			return Language.Get("Modifier_" + name, "Items");
		}
	}
}
