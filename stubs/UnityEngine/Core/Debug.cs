// Stand-in for UnityEngine.Debug (engine): prints to the console ("[log] ...", "[warning] ...", "[error] ...")
// and raises Application.logMessageReceived.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, message);
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		/// <summary>
		/// Unlike Unity, which logs the exception as passed, this stub unwraps
		/// TargetInvocationException and drops stack frames from System.Reflection onward.
		/// </summary>
		public static void LogException(Exception exception)
		{
			while (exception is System.Reflection.TargetInvocationException { InnerException: not null } tie) exception = tie.InnerException;
			var stack = string.Join("\n", (exception.StackTrace ?? "").Split('\n').TakeWhile(l => !l.TrimStart().StartsWith("at System.Reflection.")));
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, stack.TrimEnd());
		}

		static void Write(LogType type, object message, string stackTrace = "")
		{
			string text = message is null ? "Null" : message is Object o && o == null ? "null" : message.ToString();
			string tag = type == LogType.Log ? "log" : type == LogType.Warning ? "warning" : "error";
			Console.WriteLine($"[{tag}] {text}" + (type == LogType.Exception && stackTrace.Length > 0 ? "\n" + stackTrace : ""));
			Application.RaiseLog(text, stackTrace, type);
		}
	}
}
