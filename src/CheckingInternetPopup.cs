using System.Collections;
using UnityEngine;

/// <summary>
/// The connection popup. CheckInternetStatus shows it while the connection is checked again: when the server answers
/// it closes, and reloads the game if the start-up never logged in; otherwise it shows the offline message, whose
/// retry button calls CheckInternetStatus again.
/// </summary>
public class CheckingInternetPopup : Singleton<CheckingInternetPopup>
{
    public GameObject popup;
    public GameObject checkingContent;
    public GameObject offlineContent;

    private Coroutine checkCoroutine;

    void Awake()
    {
        popup.SetActive(false);
    }

    public void CheckInternetStatus()
    {
        if (checkCoroutine == null)
        {
            checkCoroutine = StartCoroutine(IE_CheckInternetStatus());
        }
    }

    public void ReloadWholeGameNonStatic()
    {
        popup.SetActive(false);
        Singleton<GameSettings>.Instance.ReloadWholeGameNonStatic();
    }

    private IEnumerator IE_CheckInternetStatus()
    {
        popup.SetActive(true);
        checkingContent.SetActive(true);
        offlineContent.SetActive(false);

        yield return StartCoroutine(Singleton<ConnectivityCheck>.Instance.IE_CheckInternet());
        checkCoroutine = null;

        if (!Singleton<ConnectivityCheck>.Instance.InternetAvailable)
        {
            checkingContent.SetActive(false);
            offlineContent.SetActive(true);
        }
        else if (!AppLoader.isLoginOk)
        {
            ReloadWholeGameNonStatic();
        }
        else
        {
            popup.SetActive(false);
        }
    }
}
