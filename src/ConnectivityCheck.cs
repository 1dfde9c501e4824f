using System.Collections;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Knows whether the game server can be reached: WebSettings.internetCheckAddr must answer without error within
/// WebSettings.timeout seconds (wall-clock, as the request is a real one). From Awake it checks again every
/// checkInterval seconds until StopChecking.
/// </summary>
public class ConnectivityCheck : Singleton<ConnectivityCheck>
{
	public float checkInterval = 30f;

	private Coroutine checkingCoroutine;

	public bool InternetAvailable { get; private set; }

	void Awake()
	{
		checkingCoroutine = StartCoroutine(IE_KeepChecking());
	}

	public void StopChecking()
	{
		if (checkingCoroutine != null)
		{
			StopCoroutine(checkingCoroutine);
			checkingCoroutine = null;
		}
	}

	public IEnumerator IE_CheckInternet()
	{
		WWW request = new WWW(WebSettings.internetCheckAddr);
		Stopwatch waited = Stopwatch.StartNew();

		while (!request.isDone && waited.Elapsed.TotalSeconds < WebSettings.timeout)
		{
			yield return null;
		}

		InternetAvailable = request.isDone && string.IsNullOrEmpty(request.error);
		Debug.Log("Internet available: " + InternetAvailable);
	}

	private IEnumerator IE_KeepChecking()
	{
		while (true)
		{
			yield return IE_CheckInternet();
			yield return new WaitForSeconds(checkInterval, true);
		}
	}
}
