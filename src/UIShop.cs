/*
 * Lists purchasable items of the selected category in a horizontal scroll view. Show reloads
 * in-app products, destroys earlier items and starts IE_ShowProducts. That coroutine counts
 * matching products to size the content, then creates one item every 0.1 seconds. In the chest
 * category it also adds a free chest entry when the chest data has a zero gem price. Each restart
 * goes through CleanupItems, which stops the old coroutine and destroys old items. Other code can
 * preselect a category and an item to scroll to before the screen shows.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIShop : UIScreen
{
    public GameObject content;
    public GameObject shopItemPrefab;

    public GameObject notAvailable;
    public GameObject iapFader;
    public Text notAvailableDescription;

    ShopItemType selectedCategory;
    
    List<UIShopItem> instantiatedItems = new List<UIShopItem>();

    public ScrollRect myScrollRect;

    //Coroutines
    Coroutine showCoroutine;

    /// <summary>
    /// Only stored here and exposed through SetLastCoinsIDPurchase and the property.
    /// </summary>
    int lastCoinsIDPurchased = -1;

    /// <summary>
    /// Index to scroll to after the next listing. -1 means none, and the value is reset to -1 once
    /// used.
    /// </summary>
    private int setScrollIndex = -1;

    public int LastCoinsIDPurchased
    {
        get{return lastCoinsIDPurchased;}
    }

    public RectTransform viewRect;
    public RectTransform contentRect;

    public UnityEngine.UI.LayoutElement contentLayout;

    public override void Show()
    {
        base.Show();
        Singleton<Purchaser>.Instance.ReloadInApps();
        CleanupItems();
        showCoroutine = StartCoroutine(IE_ShowProducts());
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(OnBackClicked);
    }

    IEnumerator IE_ShowProducts()
    {
        notAvailable.SetActive(false);
        yield return new WaitForSeconds(0.1f,true);
        bool available = false;
        int count = 0;

        //Initial loop to discover how many valid elements are there
        for (int i = 0; i < Singleton<Purchaser>.Instance.iapList.Count; i++)
        {
            {    
                // Counting uses the same filters as the instantiation loop below: valid, in the
                // selected category and, for gems, with a non-null productName.
                if(Singleton<Purchaser>.Instance.iapList[i].isValid)
                {
                    if(Singleton<Purchaser>.Instance.iapList[i].type == selectedCategory)
                    {
                        if(selectedCategory == ShopItemType.gem)
                        {
                            if((Singleton<Purchaser>.Instance.iapList[i].productName == null))
                            {
                                continue;
                            }
                        }
                        count++;
                    }
                }
            }
        }

        // The free chest adds one to the count, matching the extra entry created after the product
        // loop.
        if(selectedCategory == ShopItemType.chest)
        {
            //search for available chests
            int freeChestIndex = Singleton<GameSettings>.Instance.chestData.FindIndex
            (x =>
                x.gemsPrice == 0
            );
            
            if(freeChestIndex >=0)
            {
                count++;
            }
        }


        myScrollRect.normalizedPosition = Vector2.zero;
        // Each item gets 365 width units, and 1460 is four such items. With fewer than five items
        // and a wider view, the content is centred and horizontal scrolling is turned off;
        // otherwise it is left-pivoted and scrollable. For example, 3 items give 1095 width, which
        // sits centred and fixed in a 1600-wide view.
        if(count > 0)
        {
            if(count < 5)
            {
                if(viewRect.rect.size.x > 1460)
                {
                    contentRect.pivot = new Vector2(0.5f,contentRect.pivot.y);
                    myScrollRect.horizontal = false;
                    
                }
                else
                {
                    contentRect.pivot = new Vector2(0.0f,contentRect.pivot.y);
                    myScrollRect.horizontal = true;
                }
            }
            else
            {
                contentRect.pivot = new Vector2(0.0f,contentRect.pivot.y);
                myScrollRect.horizontal = true;
            }
            contentLayout.minWidth = 365*count;
            contentLayout.preferredWidth  = 365*count;
        }
        // Only the content's y is reset, to 35; x is kept.
        contentRect.localPosition = new Vector2(contentRect.localPosition.x,35);
        yield return null;

        for (int i = 0; i < Singleton<Purchaser>.Instance.iapList.Count; i++)
        {
            {
                if(Singleton<Purchaser>.Instance.iapList[i].isValid)
                {
                    
                    if(Singleton<Purchaser>.Instance.iapList[i].type == selectedCategory)
                    {
                        if(selectedCategory == ShopItemType.gem)
                        {
                            if((Singleton<Purchaser>.Instance.iapList[i].productName == null))
                            {
                                continue;
                            }
                        }
                        InstantiateProduct(Singleton<Purchaser>.Instance.iapList[i]);
                        available = true;
                        // Items appear one every 0.1 seconds. Because CleanupItems stops this
                        // coroutine, changing category midway stops any further items.
                        yield return new WaitForSeconds(0.1f,true);
                    }
                }
            }
        }


        // The free chest is a local product named FREE CHEST with that chest's id and imageRes -1.
        // It is added after the store products, so it comes last.
        if(selectedCategory == ShopItemType.chest)
        {
            //add this one
            Purchaser.IAPProduct p = new Purchaser.IAPProduct();
            p.productName = "FREE CHEST";

            //search for available chests
            int freeChestIndex = Singleton<GameSettings>.Instance.chestData.FindIndex
            (x =>
                x.gemsPrice == 0
            );
            if(freeChestIndex >=0)
            {
                p.id = Singleton<GameSettings>.Instance.chestData[freeChestIndex].id;
                p.isValid = true;
                p.imageRes = -1;
                InstantiateProduct(p);
                available = true;
            }
            
        }

        // When nothing was shown, a localized message is chosen for the category. Otherwise, a
        // pending scroll index is applied after one more frame.
        if(!available)
        {
            notAvailable.SetActive(true);
            if(selectedCategory == ShopItemType.chest)
            notAvailableDescription.text = I2.Loc.ScriptLocalization.Get("shopNoChests");
            else if(selectedCategory == ShopItemType.coin)
            notAvailableDescription.text = I2.Loc.ScriptLocalization.Get("shopNoCoins");
            else if(selectedCategory == ShopItemType.gem)
            notAvailableDescription.text = I2.Loc.ScriptLocalization.Get("shopNoIaps");
            else
            notAvailableDescription.text = I2.Loc.ScriptLocalization.Get("shopNoOffers");
        }
        else if(setScrollIndex > -1)
        {
            yield return null;
            ScrollToItem(setScrollIndex);
            setScrollIndex = -1;
        }
    }

    /// <summary>
    /// Items are parented under content, reset to its local origin and tracked in instantiatedItems
    /// for cleanup and button-state changes.
    /// </summary>
    void InstantiateProduct(Purchaser.IAPProduct product)
    {
        GameObject go = Instantiate(shopItemPrefab,Vector3.zero,Quaternion.identity,content.transform);
        go.transform.localPosition = Vector3.zero;
        UIShopItem newItem = go.GetComponent<UIShopItem>();
        newItem.Init(product,myScrollRect);
        if(newItem != null)
        {instantiatedItems.Add(newItem);}
    }

    /// <summary>
    /// Stops the running listing before destroying items, so no new items appear after the clear.
    /// Entries that were already destroyed are skipped.
    /// </summary>
    void CleanupItems()
    {
        if(showCoroutine != null)
        { StopCoroutine(showCoroutine); }
        for(int i = 0; i< instantiatedItems.Count; i++)
        {
            if(instantiatedItems[i] != null)
            {Destroy(instantiatedItems[i].gameObject);}
        }
        instantiatedItems.Clear();
    }

    #region Event handlers

    /// <summary>
    /// The nav bar index is cast directly to ShopItemType.
    /// </summary>
    public void OnNavBarClicked(int index)
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        CleanupItems();
        selectedCategory = ((ShopItemType)index);
        showCoroutine = StartCoroutine(IE_ShowProducts());
    }

    public void OnBackClicked()
    {
        // Returns to whichever screen was shown before the shop.
        Singleton<UIScreenController>.Instance.SwitchToScreen(Singleton<UIScreenController>.Instance.lastScreen);
    }

    #endregion

    public void SetCategory(ShopItemType cat)
    {
        selectedCategory = cat;
    }

    public void SetItemsBuyState(bool state)
    {
        for(int i = 0; i < instantiatedItems.Count; i++)
        {
            // Items whose price text is exactly FREE are skipped, so the free chest button is left
            // out of this change.
            if(!instantiatedItems[i].price.text.Equals("FREE"))
            instantiatedItems[i].buy.interactable = state;
        }
    }

    public void SetFreeChestState(bool state)
    {
        if(selectedCategory == ShopItemType.chest)
        {
            // Searches from the end because the free chest is added last. Only the first FREE item
            // found is updated, and nothing happens outside the chest category.
            for(int i = instantiatedItems.Count -1; i >= 0; i--)
            {
                if(instantiatedItems[i].price.text.Equals("FREE"))
                {
                    instantiatedItems[i].FreeChestCollected(state);
                    break;
                }
            }
        }
    }

    public void SetScrollToItem(int index)
    {
        setScrollIndex = index;
    }

    void ScrollToItem(int index)
    {
        if(myScrollRect.content.childCount > 0)
        {
            myScrollRect.StopMovement();
            // The index is clamped to 0..childCount and turned into a horizontal fraction; for
            // example, item 2 of 8 children gives 0.25. With no children, nothing scrolls.
            index = Mathf.Clamp(index,0,myScrollRect.content.childCount);
            StartCoroutine(IE_ScrollToUpdate(new Vector2(((float)index/myScrollRect.content.childCount), 0f)));
        }
    }

    IEnumerator IE_ScrollToUpdate(Vector2 pos)
    {
        float t = 0f;
        // For about one unscaled second, each frame moves a quarter of the remaining distance, so
        // the view eases toward the target.
        while(t < 1f)
        {
            t += Time.unscaledDeltaTime;
            myScrollRect.normalizedPosition = Vector2.Lerp(myScrollRect.normalizedPosition,pos,0.25f);
            yield return null;
        }
    }

    public void SetLastCoinsIDPurchase(int coinID)
    {
        lastCoinsIDPurchased = coinID;
    }
}
