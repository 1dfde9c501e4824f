/*
 * List entry for one consumable type that shows its count as plain text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIConsumableItem : MonoBehaviour 
{
    public Consumables type;

    public Text itemCount;
    public Image icon;

	public void Init(int count)
    {
        itemCount.text = count.ToString ();
    }
}
