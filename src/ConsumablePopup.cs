/*
 * Lets the player move consumables between their shared pool and one world-map area. Show tints
 * the header from the current UIWorldMap area and widens the layout during the consumables
 * tutorial states. RequestData then fetches counts from the server before it reveals the controls.
 * Add and remove move one unit between totalAvailable and totalUsed and keep the net change in
 * changes; holding a button repeats the step through a coroutine. Continue sends changes to the
 * server only when it is nonzero and locks hiding until that request finishes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ConsumablePopup : PopupTemplate
{
    public Text usedValue;
    public Text totalValue;
    public Text cellIndex;
    public Image cellIcon;
    public RectTransform bg;
    public Transform loading;
    public GameObject container;
    public Button add;
    public Button remove;
    public Image addImage1;
    public Image addImage2;
    public Image removeImage;
    public MeshRenderer cardMesh;

    private int current;
    private int disponsible;
    public Button confirm;
    public GameObject tutorialText;
    [HideInInspector]
    public int changes;

    private int totalAvailable;
    private int totalUsed;

    /// <summary>
    /// Set for the two tutorial states; Hide then runs afterOk and sets CanHide back to true.
    /// </summary>
    private bool isTutorial;

    Coroutine updateConsumablesValueCoroutine;

    /// <summary>
    /// Tint for add and remove icons while their button is disabled.
    /// </summary>
    private Color disabledColor = new Color(4f / 255f, 155f/255f, 156f/255f);

    public override void Show()
    {
        base.Show();
        changes = 0;
        cellIndex.text = popupData.areaIndex.ToString();
        // Assumes the current screen is a UIWorldMap; on any other screen the as-cast yields null
        // and this line throws.
        cellIndex.color = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[popupData.areaIndex].textColor;
        cellIcon.color = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[popupData.areaIndex].unlockedColor;
        container.SetActive(false);

        if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourneyWon || Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuConsumables) {
            isTutorial = true;

            // Locks hiding and starts the delayed unlock only when hiding is currently allowed, so
            // a second lock is never stacked.
            if (Singleton<PopupManager>.Instance.CanHide) {
                Singleton<PopupManager>.Instance.CanHide = false;
                StartCoroutine(IE_DelayCanHide());
            }

            // Grows the background by 40 and lifts the container by 54 to make room for the
            // tutorial text.
            Vector2 newSize = bg.sizeDelta;
            newSize.y += 40;
            bg.sizeDelta = newSize;
            container.transform.localPosition += Vector3.up * 54;

            tutorialText.SetActive(true);

            // Moves the server-side tutorial state on to MenuConsumables, so later shows skip this
            // request.
            if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourneyWon) {
                StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuConsumables));
            }
        }

        StartCoroutine(RequestData());
    }

    private System.Collections.IEnumerator RequestData()
    {
        loading.gameObject.SetActive(true);
        // Waits until the request has refreshed playerData and the area data before reading the
        // counts.
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestConsumables(popupData.areaIndex));

        loading.gameObject.SetActive(false);
        container.SetActive(true);

        // Working copies; game settings are not touched until Continue sends changes.
        totalAvailable = Singleton<GameSettings>.Instance.playerData.consumables;
        totalUsed = Singleton<GameSettings>.Instance.areas[popupData.areaIndex].activeConsumables;

        UpdateValues();

        // Card
        int randomCard = UnityEngine.Random.Range(0, 8);
        // Random.Range with int bounds returns 0 to 7; a roll of 1 always shows Barrel, and every
        // other roll shows the Consumables value with that number.
        string spriteName = "Render_" + ((randomCard == 1) ? Consumables.Barrel.ToString() : ((Consumables)randomCard).ToString());
        cardMesh.material.mainTexture = (Resources.Load(spriteName, typeof(Sprite)) as Sprite).texture;
    }

    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Hide();
    }

    public override void Hide()
    {
        if (isTutorial) {
            if (popupData.afterOk != null) {
                popupData.afterOk();
            }

            Singleton<PopupManager>.Instance.CanHide = true;
        }

        base.Hide();
    }

    public void ExecuteContinue()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        // A net change of zero, such as one add followed by one remove, closes the popup without
        // calling the server.
        if (changes != 0)
        {
            // Confirm is disabled so the request cannot be sent twice while it is in flight.
            Singleton<PopupManager>.Instance.CanHide = false;
            confirm.interactable = false;
            StartCoroutine(SetData());
        }
        else
        {
            Hide();
        }
    }

    private System.Collections.IEnumerator SetData()
    {
        Analytics.Instance.logSetConsumablesEvent("Area: " + popupData.areaIndex, changes);
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestSetConsumables(popupData.areaIndex, changes));
        // Hiding is unlocked before Hide runs; in the tutorial case Hide also sets CanHide to
        // true.
        Singleton<PopupManager>.Instance.CanHide = true;
        confirm.interactable = true;
        Hide();
    }

    private void UpdateValues()
    {
        // Button state and tint come only from the two counts, so every change must end in a call
        // to this method.
        if(totalAvailable <= 0)
        {
            add.interactable = false;
            addImage1.color = disabledColor;
            addImage2.color = disabledColor;
        }
        else
        {
            add.interactable = true;
            addImage1.color = Color.white;
            addImage2.color = Color.white;
        }

        if (totalUsed <= 0)
        {
            remove.interactable = false;
            removeImage.color = disabledColor;
        }
        else
        {
            remove.interactable = true;
            removeImage.color = Color.white;
        }

        usedValue.text = Functions.FormatToCurrency(totalUsed);
        totalValue.text = Functions.FormatToCurrency(totalAvailable);
    }

    public void OnAddClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        if (totalAvailable > 0)
        {
            // One unit moves from the pool to the area, so totalUsed plus totalAvailable stays
            // constant.
            changes++;
            totalUsed++;
            totalAvailable--;

            UpdateValues();
        }
        else
        {
            // When the pool is empty, a hint appears instead.
            Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintNoTraps"));
        }
    }

    public void OnRemoveClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        if (totalUsed > 0)
        {
            changes--;
            totalUsed--;
            totalAvailable++;

            UpdateValues();
        }
    }

    public void OnAddDown()
    {
        OnAddClicked();
        // Stops any earlier repeat first, so only one repeat coroutine runs at a time.
        if (updateConsumablesValueCoroutine != null) StopCoroutine(updateConsumablesValueCoroutine);
        updateConsumablesValueCoroutine = StartCoroutine(IE_UpdateConsumablesValue(true));
    }

    public void OnAddUp()
    {
        Debug.Log("OnAddUp");
        if (updateConsumablesValueCoroutine != null) StopCoroutine(updateConsumablesValueCoroutine);
    }

    public void OnRemoveDown()
    {
        OnRemoveClicked();
        if (updateConsumablesValueCoroutine != null) StopCoroutine(updateConsumablesValueCoroutine);
        updateConsumablesValueCoroutine = StartCoroutine(IE_UpdateConsumablesValue(false));
    }

    public void OnRemoveUp()
    {
        if (updateConsumablesValueCoroutine != null) StopCoroutine(updateConsumablesValueCoroutine);
    }

    IEnumerator IE_UpdateConsumablesValue(bool shouldAdd)
    {
        // The first repeat comes after 0.5 s and later ones every 0.15 s, so a one-second hold
        // adds about five units: the press itself plus repeats near 0.5, 0.65, 0.8 and 0.95 s.
        yield return new WaitForSeconds(0.5f);
        while (true)
        {
            if (shouldAdd)
            {
                OnAddClicked();
                // Add checks after adding and remove checks before removing; both stop once their
                // source reaches zero.
                if (totalAvailable <= 0)
                    break;
            }
            else
            {
                if (totalUsed > 0)
                {
                    OnRemoveClicked();
                }
                else
                {
                    break;
                }
            }

            yield return new WaitForSeconds(0.15f);
        }

        // Cleared when the loop ends on its own, so the button-up handlers find nothing to stop.
        updateConsumablesValueCoroutine = null;
    }
}
