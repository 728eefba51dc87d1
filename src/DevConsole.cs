/*
 * Provides an in-game text console, toggled with F1, that copies every Unity log message into a
 * text box and accepts typed commands. Start hides the panel and subscribes HandleLog to the
 * global log event, and OnDestroy unsubscribes it. ExecuteCommand echoes and records the typed
 * command, hands it to ProcessCommand, then clears and refocuses the field. Up and Down arrows
 * walk the recorded history while the field has focus.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class DevConsole : MonoBehaviour
{
    public GameObject consolePanel;
    public TMP_Text logText;
    public TMP_InputField inputField;

    private bool isOpen = false;
    private List<string> commandHistory = new List<string>();
    /// <summary>
    /// Starts at -1; after each command it is set to the list count, one past the newest entry, so
    /// the first Up press lands on the newest command.
    /// </summary>
    private int historyIndex = -1;

    void Start()
    {
        // Returning early also skips the log subscription, so a console missing references never
        // receives messages.
        if (consolePanel == null || inputField == null || logText == null)
        {
            Debug.LogError("Console panel, input field, or log text is not assigned!");
            return;
        }
        consolePanel.SetActive(false);
        Application.logMessageReceived += HandleLog;
        Debug.Log("DevConsole Initialized");
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            Debug.Log("F1 Pressed");
            isOpen = !isOpen;
            consolePanel.SetActive(isOpen);
            if (isOpen)
            {
                inputField.gameObject.SetActive(true);
                inputField.Select();
                inputField.ActivateInputField();
            }
        }

        if (isOpen && inputField.isFocused && commandHistory.Count > 0)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Clamping keeps the index inside the list. For example, with 3 commands and index
                // 3, Up gives 2, and repeated Down stops at 2 rather than returning to an empty
                // line.
                historyIndex = Mathf.Clamp(historyIndex - 1, 0, commandHistory.Count - 1);
                inputField.text = commandHistory[historyIndex];
                inputField.caretPosition = inputField.text.Length;
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                historyIndex = Mathf.Clamp(historyIndex + 1, 0, commandHistory.Count - 1);
                inputField.text = commandHistory[historyIndex];
                inputField.caretPosition = inputField.text.Length;
            }
        }
    }

    void OnDestroy()
    {
        // The log event is static, so it would otherwise keep calling this console after it is gone
        Application.logMessageReceived -= HandleLog;
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Messages are appended even while the panel is hidden, and the text is never trimmed
        // except by the clear command.
        logText.text += $"\n[{type}] {logString}";
    }

    public void ExecuteCommand()
    {
        if (inputField == null || logText == null)
        {
            Debug.LogError("UI components are not assigned!");
            return;
        }

        // The trimmed text is what gets recorded and matched; whitespace-only input is ignored and
        // left in the field.
        string command = inputField.text.Trim();
        if (string.IsNullOrEmpty(command)) return;

        // The echo is written before processing, so clear also erases its own echo.
        logText.text += "\n> " + command;
        commandHistory.Add(command);
        historyIndex = commandHistory.Count;

        ProcessCommand(command);
        inputField.text = "";
        inputField.Select();
        inputField.ActivateInputField();
    }

    private void ProcessCommand(string command)
    {
        // Matching is case-insensitive, so HELP and help take the same branch.
        switch (command.ToLower())
        {
            case "clear":
                logText.text = "";
                break;
            case "help":
                logText.text += "\nAvailable commands:\n clear - Clears the console\n help - Shows this help message";
                break;
            default:
                logText.text += "\nUnknown command";
                break;
        }
    }
}
