/*
 * Mirrors every Unity log message into an on-screen TextMeshPro list, with errors and exceptions
 * in red. The ShowDebugConsole action shows or hides the list, and ClearDebugConsole empties it
 * while it is visible. The static Log goes through the most recently awakened instance, or falls
 * back to plain Debug.Log when there is none.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DebugConsole : MonoBehaviour
{
    private static DebugConsole _instance;
    [SerializeField]
    private Canvas _canvas;

    [SerializeField]
    private TMP_Text _text;

    private List<string> _logItems = new List<string>();
    
    private void Awake()
    {
        _instance = this;
        _canvas.enabled = false;
        Application.logMessageReceived += LogCallback;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= LogCallback;
    }

    private void Update()
    {
        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ShowDebugConsole))
        {
            _canvas.enabled = !_canvas.enabled;
        }

        if (_canvas.enabled && InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ClearDebugConsole))
        {
	        _logItems.Clear();
	        UpdateConsoleDisplay();
        }
    }

    /// <summary>
    /// Rebuilds the whole text, then drops the oldest entry and recurses while the rendered height
    /// exceeds 1000, trimming from the top until the list fits.
    /// </summary>
    void UpdateConsoleDisplay()
    {
	    try
	    {
		    string consoleText = "";
		    for (int i = 0; i < _logItems.Count; i++)
		    {
			    consoleText += _logItems[i] + "\n";
		    }

		    _text.text = consoleText;
		    _text.ForceMeshUpdate();

		    if (_logItems.Count > 0)
		    {
			    if (_text.textBounds.size.y > 1000)
			    {
				    _logItems.RemoveAt(0);
				    UpdateConsoleDisplay();
			    }
		    }
	    }
	    catch (Exception ex)
	    {
	    }
    }

    public void LogCallback(string condition, string stackTrace, LogType type)
    {
	    LogToConsole(condition, type);
    }

    void LogToConsole(string text, LogType type = LogType.Log)
    {
	    string color = "#FFFFFF";
	    if (type == LogType.Error || type == LogType.Exception)
	    {
		    color = "#FF0000";
	    }
			
	    // Each line opens its own color tag, which then applies up to the next line's tag.
	    _logItems.Add($"<color={color}>" + text);
	    UpdateConsoleDisplay();
    }

    public static void Log(string text)
    {
	    if (_instance != null)
			_instance.LogToConsole(text);
	    else
	    {
			Debug.Log(text);
	    }
	 
    }
}
