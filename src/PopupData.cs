/*
 * Carries the parameters for opening a popup: type, texts, chest kind, currency amounts, indices,
 * callbacks and an arbitrary payload. Each constructor assigns every field, as a C# struct
 * constructor must, and fills whatever it does not take with neutral values. Some constructors
 * reuse fields for other meanings. The product constructor puts price in coins, productID in
 * areaIndex, imageType in tourneyIndex and the Currency in customData. Index defaults differ: most
 * constructors use 0, while the all-optional one uses -1.
 */
using UnityEngine;

public struct PopupData
{
    /// <summary>
    /// Set to true by every constructor except those that take it as a parameter.
    /// </summary>
    public bool canHideOnShow;
    public PopupType popupType;

    public string title;
    public string text;

    /// <summary>
    /// chestCategory holds a ChestType and chestType holds a ChestRarity; both are none when no
    /// chest is involved.
    /// </summary>
    public ChestType chestCategory;
    public ChestRarity chestType;

    /// <summary>
    /// Also carries the product price when built by the product constructor.
    /// </summary>
    public int coins;
    public int keys;
    public int diamonds;

    /// <summary>
    /// Also carries productID in the product constructor.
    /// </summary>
    public int areaIndex;
    /// <summary>
    /// Also carries imageType in the product constructor.
    /// </summary>
    public int tourneyIndex;

    public System.Action afterOk;
    public System.Action afterCancel;

    /// <summary>
    /// Boxed value; the product constructor stores a Currency here.
    /// </summary>
    public object customData;

    /// <summary>
    /// Message popup with title and text; afterCancel is always null.
    /// </summary>
    public PopupData(PopupType _popupType, string _title, string _text, System.Action afterOk = null)
    {
        canHideOnShow = true;

        popupType = _popupType;

        title = _title;
        text = _text;

        chestCategory = ChestType.none;
        chestType = ChestRarity.none;

        coins = 0;
        keys = 0;
        diamonds = 0;

        areaIndex = 0;
        tourneyIndex = 0;

        this.afterOk = afterOk;
        this.afterCancel = null;

        customData = null;
    }

    /// <summary>
    /// Flag-and-callbacks form with empty title and text.
    /// </summary>
    public PopupData(PopupType _popupType, bool canHideOnShow = true, System.Action afterOk = null, System.Action afterCancel = null, object customData = null)
    {
        popupType = _popupType;

        title = string.Empty;
        text = string.Empty;

        this.canHideOnShow = canHideOnShow;

        chestCategory = ChestType.none;
        chestType = ChestRarity.none;

        coins = 0;
        keys = 0;
        diamonds = 0;

        areaIndex = 0;
        tourneyIndex = 0;

        this.afterOk = afterOk;
        this.afterCancel = afterCancel;

        this.customData = customData;
    }

    /// <summary>
    /// Area and tournament form; callers pass ids, which are stored as indices.
    /// </summary>
    public PopupData(PopupType _popupType, int areaID, int tournamentID, System.Action afterOk = null)
    {
        canHideOnShow = true;

        popupType = _popupType;

        title = string.Empty;
        text = string.Empty;

        chestCategory = ChestType.none;
        chestType = ChestRarity.none;

        coins = 0;
        keys = 0;
        diamonds = 0;

        areaIndex = areaID;
        tourneyIndex = tournamentID;

        this.afterOk = afterOk;
        this.afterCancel = null;

        customData = null;
    }

    /// <summary>
    /// Chest reward form with area and currency amounts; no callbacks are attached.
    /// </summary>
    public PopupData(PopupType _popupType, ChestType category, ChestRarity chestType, int area, int coins, int keys, int diamonds)
    {
        canHideOnShow = true;

        popupType = _popupType;

        title = string.Empty;
        text = string.Empty;

        chestCategory = category;
        this.chestType = chestType;
        this.coins = coins;
        this.keys = keys;
        this.diamonds = diamonds;

        areaIndex = area;
        tourneyIndex = 0;

        afterOk = null;
        afterCancel = null;

        customData = null;
    }

    public PopupData(PopupType _popupType, ChestType category, ChestRarity chestType, int tourneyIndex)
    {
        canHideOnShow = true;

        popupType = _popupType;

        title = string.Empty;
        text = string.Empty;

        chestCategory = category;
        this.chestType = chestType;
        coins = 0;
        keys = 0;
        diamonds = 0;

        areaIndex = 0;
        this.tourneyIndex = tourneyIndex;

        afterOk = null;
        afterCancel = null;

        customData = null;
    }

    public PopupData(PopupType _popupType, ChestType category, ChestRarity chestType, object customData)
    {
        canHideOnShow = true;

        popupType = _popupType;

        title = string.Empty;
        text = string.Empty;

        chestCategory = category;
        this.chestType = chestType;
        coins = 0;
        keys = 0;
        diamonds = 0;

        areaIndex = 0;
        tourneyIndex = 0;

        afterOk = null;
        afterCancel = null;

        this.customData = customData;
    }

    /// <summary>
    /// Product form that packs its fields into the general slots. For example, price 50, productID
    /// 3 and imageType 2 become coins 50, areaIndex 3 and tourneyIndex 2.
    /// </summary>
    public PopupData(PopupType _popupType, string productTitle, string rewardText, int productID, int price, Currency productType, int imageType, System.Action callback)
    {
        canHideOnShow = true;

        popupType = _popupType;

        title = productTitle;
        text = rewardText;

        chestCategory = ChestType.none;
        chestType = ChestRarity.none;

        coins = price;
        keys = 0;
        diamonds = 0;

        areaIndex = productID;
        tourneyIndex = imageType;

        afterOk = callback;
        afterCancel = null;

        customData = productType;
    }

    /// <summary>
    /// Fully optional form where gems map to diamonds, and areaIndex and tourneyIndex default to -1
    /// rather than 0.
    /// </summary>
    public PopupData(
        PopupType _popupType,
        string productTitle = "",
        string rewardText = "",

        int coins = 0,
        int gems = 0,
        int keys = 0,

        ChestType chestCategory = ChestType.none,
        ChestRarity chestType = ChestRarity.none,

        bool canHide = true,

        int areaIndex = -1,
        int tourneyIndex = -1,

        System.Action afterOk = null,
        System.Action afterCancel = null,
        object customData = null
    )
    {
        canHideOnShow = canHide;

        popupType = _popupType;

        title = productTitle;
        text = rewardText;

        this.chestCategory = chestCategory;
        this.chestType = chestType;
        this.coins = coins;
        this.keys = keys;
        this.diamonds = gems;

        this.areaIndex = areaIndex;
        this.tourneyIndex = tourneyIndex;

        this.afterOk = afterOk;
        this.afterCancel = afterCancel;

        this.customData = customData;
    }
}
