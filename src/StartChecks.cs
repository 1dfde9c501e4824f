using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The blocking start-up screens: maintenance (the server is in maintenance, fails or sends no data) and version (the
/// server asks for a newer game). The loader stops behind them; the maintenance screen's button (Retry) starts the
/// game again.
/// </summary>
public class StartChecks : Singleton<StartChecks>
{
	public GameObject maintenanceScreen;
	public GameObject versionScreen;

	void Awake()
	{
		maintenanceScreen.SetActive(false);
		versionScreen.SetActive(false);
	}

	public void ShowMaintenanceCheck()
	{
		Debug.Log("Maintenance check shown");
		versionScreen.SetActive(false);
		maintenanceScreen.SetActive(true);
	}

	public void ShowVersionCheck()
	{
		Debug.Log("Version check shown");
		maintenanceScreen.SetActive(false);
		versionScreen.SetActive(true);
	}

	public void Retry()
	{
		maintenanceScreen.SetActive(false);
		SceneManager.LoadScene(0);
	}
}
