/*
 * Chest button that opens the shop on the chest category and records in GameSettings which chest
 * rarity it shows, resetting that record to none when destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FreeItemChest : MonoBehaviour
{
    [SerializeField]
    private Image image;

    [SerializeField]
    private Button button;

    [Space]
    [SerializeField]
    private Sprite[] chestImages;

    private void Awake()
    {
        // Clears existing listeners first so only this handler runs.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => 
        {
            UIShop shopScreen = Singleton<UIScreenController>.Instance.GetScreen<UIShop>(UIScreenType.Shop);

            if (shopScreen != null)
            {
                shopScreen.SetCategory(ShopItemType.chest);
            }

            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
        });
    }

    public void SetChestImage(ChestRarity chestRarity)
    {
        // Sprites are indexed by the rarity's enum value.
        image.sprite = chestImages[(int)chestRarity];
        GameSettings.Instance.freeChestActiveType = chestRarity;
    }

    void OnDestroy()
    {
        // Checks that the GameSettings instance still exists before writing to it.
        if (GameSettings.Instance)
        {
            GameSettings.Instance.freeChestActiveType = ChestRarity.none;
        }
    }
}
