// Stand-in for Unity's UnityEngine.Debug: writes to EngineHost.Log and raises Application.logMessageReceived,
// unless unityLogger.logEnabled is off.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static readonly Logger unityLogger = new Logger();

		public static void Log(object message) => Write(LogType.Log, message, "");
		public static void LogError(object message) => Write(LogType.Error, message, Environment.StackTrace);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception.StackTrace);

		static void Write(LogType type, object message, string stackTrace)
		{
			if (!unityLogger.logEnabled)
				return;
			string text = message == null ? "Null" : message.ToString();
			EngineHost.Log?.Invoke(type == LogType.Log ? text : type + ": " + text);
			Application.Logged(message is Exception e ? e.GetType().Name + ": " + e.Message : text, stackTrace ?? "", type);
		}
	}

	/// <summary>
	/// Only the on/off switch; Unity's Logger also carries a log handler and a log type filter.
	/// </summary>
	public class Logger
	{
		public bool logEnabled { get; set; } = true;
	}
}
