// Stand-in for Google Analytics for Unity's GoogleAnalyticsV4 component: accepts the hits and writes them to the log.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public void StartSession() { Debug.Log("GA: start session"); }
	public void StopSession() { Debug.Log("GA: stop session"); }
	public void DispatchHits() { Debug.Log("GA: dispatch hits"); }
	public void LogScreen(string title) { Debug.Log("GA: screen " + title); }
	public void LogEvent(EventHitBuilder builder) { Debug.Log("GA: event " + builder); }
	public void LogTransaction(TransactionHitBuilder builder) { Debug.Log("GA: transaction " + builder); }
	public void LogException(string exceptionDescription, bool isFatal) { Debug.Log("GA: exception " + exceptionDescription); }
}
