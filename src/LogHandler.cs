/*
 * Turns Unity error logs into an analytics report and an error dialog whose text and button action
 * depend on the scene and the error text. Handlers are attached in OnEnable and removed in
 * OnDisable, so only an enabled instance reacts. Native SDK errors are only reported and show no
 * dialog.
 */
using System;
using UnityEngine;
using FyberPlugin;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine.SceneManagement;

public class LogHandler : MonoBehaviour
{
	[HideInInspector]
	public bool wasError;
	[HideInInspector]
	public string errorMessage;
	void OnEnable()
	{
		Application.logMessageReceived += HandleLog;
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
	}
	
	void OnDisable()
	{
		Application.logMessageReceived -= HandleLog;
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
	}

	void OnNativeExceptionReceivedFromSDK(string message)
	{
		AnalyticsProcessor.ReportError(message, message);
	}
	
	/// <summary>
	/// Warnings and plain logs return early. Exceptions, errors and asserts set wasError, keep the
	/// message with its stack trace, report it and open the dialog.
	/// </summary>
	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		if (type != LogType.Exception && type != LogType.Error && type != LogType.Assert)
			return;
			
		wasError = true;
		errorMessage = String.Format("SUPERFARM ERROR - {0} - {1}", logString, stackTrace);

		AnalyticsProcessor.ReportError(logString, stackTrace);
		HandleError(logString);
	}
	
	private void HandleError(string errorString)
	{
		// Default dialog action quits the app; only the retry and update cases replace it.
		Action action = Application.Quit;
		// Entries go to the dialog in this order: the "error_oops" text, the message, the button
		// label and, in the retry cases, a literal "false".
		var message = new List<string>();
		message.Add(LanguageManager.Instance.GetTextValue("error_oops"));
		
		// In the Preloader scene the dialog is the child ErrorWindow, and retries use the
		// ServerActions on "Canvas". In other scenes the GUI shows the window, and retries use
		// GameManager's ServerActions.
		if (SceneManager.GetActiveScene().name == "Preloader")
		{
			if (errorString.IndexOf("Cannot resolve destination host") != -1)
			{
				message.Add(LanguageManager.Instance.GetTextValue("turn_on_the_internet"));
				message.Add(LanguageManager.Instance.GetTextValue("retry"));
				message.Add("false");
				// Canvas is looked up at error time and captured by the retry lambda.
				GameObject holderObject = GameObject.Find("Canvas");
				action = () => { holderObject.GetComponent<ServerActions>().ResendLastOne(); };
			} else if (errorString.IndexOf("Response timeout") != -1)
			{
				message.Add(LanguageManager.Instance.GetTextValue("unavailable"));
				message.Add(LanguageManager.Instance.GetTextValue("ok"));
			} else if (errorString.IndexOf("Application is too old") != -1)
			{
				message.Add(LanguageManager.Instance.GetTextValue("update_the_game"));
				message.Add(LanguageManager.Instance.GetTextValue("update"));
				// For an outdated app, the button opens the store page and then quits.
				action = delegate 
				{
					Application.OpenURL("market://details?id=com.talrinix.game.free.superfarm_heroes");
					Application.Quit();
				};
			} else
			{
				message.Add(LanguageManager.Instance.GetTextValue("error_crushed"));
				message.Add(LanguageManager.Instance.GetTextValue("ok"));
			}
			GameObject errorWindow = transform.Find("ErrorWindow").gameObject;
			errorWindow.GetComponent<ErrorWindow>().Init(message, action);
			errorWindow.SetActive(true);
		} else
		{
			if (errorString.IndexOf("Cannot resolve destination host") != -1)
			{
				message.Add(LanguageManager.Instance.GetTextValue("turn_on_the_internet"));
				message.Add(LanguageManager.Instance.GetTextValue("retry"));
				message.Add("false");
				action = () => { GameManager.instance.GetComponent<ServerActions>().ResendLastOne(); };
			} else if (errorString.IndexOf("Response timeout") != -1)
			{
				message.Add(LanguageManager.Instance.GetTextValue("unavailable"));
				message.Add(LanguageManager.Instance.GetTextValue("retry"));
				message.Add("false");
				action = () => { GameManager.instance.GetComponent<ServerActions>().ResendLastOne(); };
			} else
			{
				message.Add(LanguageManager.Instance.GetTextValue("error_crushed"));
				message.Add(LanguageManager.Instance.GetTextValue("ok"));
			}
			// Outside the preloader, a response timeout offers retry as a host-resolve failure does.
			GameManager.instance.GUI.showWindow("ErrorWindow", message, action);
		}
	}
}
