/*
 * Formats messages with string.Format and sends them to Unity's console by severity, splitting
 * text longer than 1023 characters into consecutive pieces; D and V add a prefix to the format
 * string.
 */
using UnityEngine;
using System;

public static class Log {
	private const int MAX_LOG_MSG_LENGTH = 1023;

	private delegate void LowLevelLoggingFunc(string message);
	public static void E(string message, params object[] args) { LogMsgInternal(Debug.LogError, string.Format(message, args)); }
	public static void W(string message, params object[] args) { LogMsgInternal(Debug.LogWarning, string.Format(message, args)); }
	public static void I(string message, params object[] args) { LogMsgInternal(Debug.Log, string.Format(message, args));	}
	public static void D(string message, params object[] args) { LogMsgInternal(Debug.Log, string.Format("DEBUG: " + message, args));	}
	public static void V(string message, params object[] args) { LogMsgInternal(Debug.Log, String.Format("VERBOSE: " + message, args)); }

	private static void LogMsgInternal(LowLevelLoggingFunc loggingFunc, string message) {
		int messageLen = message.Length;
		if (messageLen <= MAX_LOG_MSG_LENGTH) {
			loggingFunc(message);
		} else {
			int logMsgStartPosn = 0;
			while (logMsgStartPosn < messageLen) {
				int charsRemainingOnLine = messageLen - logMsgStartPosn;
				// A 2500-character message is sent as pieces of 1023, 1023 and 454 characters,
				// each logged as a separate entry.
				int logMsgLen = charsRemainingOnLine <= MAX_LOG_MSG_LENGTH ? charsRemainingOnLine : MAX_LOG_MSG_LENGTH;
				loggingFunc(message.Substring(logMsgStartPosn, logMsgLen));
				logMsgStartPosn += logMsgLen;
			}
		}
	}
}
