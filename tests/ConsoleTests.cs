/*
 * Drives the developer console with F1 and the arrow keys. Log messages must appear in its text
 * with their level, and commands must echo after "> " and answer. History must step back and
 * forth, and once the console object is destroyed, later logs must leave its text unchanged.
 */
using UnityEngine;
using Xunit;

public class ConsoleTests : SceneTest
{
    [Fact]
    public void ConsoleTogglesShowsLogsAnswersCommandsAndRecallsHistory()
    {
        DevConsole console = Scene.DevConsole;
        Engine.Step(Frame);
        Assert.False(console.consolePanel.activeSelf);

        Hold(KeyCode.F1, Frame);
        Assert.True(console.consolePanel.activeSelf);
        Debug.LogWarning("Shields low");
        Assert.Contains("[Warning] Shields low", console.logText.text);

        console.inputField.text = "help";
        console.ExecuteCommand();
        Assert.Contains("> help\nAvailable commands:", console.logText.text);
        console.inputField.text = "warp";
        console.ExecuteCommand();
        Assert.EndsWith("> warp\nUnknown command", console.logText.text);
        // Commands match regardless of case: "CLEAR" empties the log.
        console.inputField.text = "CLEAR";
        console.ExecuteCommand();
        Assert.Equal("", console.logText.text);

        Hold(KeyCode.UpArrow, Frame);
        Assert.Equal("CLEAR", console.inputField.text);
        Hold(KeyCode.UpArrow, Frame);
        // Three commands but four Up presses still give "help", so history stops at the oldest
        // entry instead of wrapping; Down then moves one entry newer.
        Hold(KeyCode.UpArrow, Frame);
        Hold(KeyCode.UpArrow, Frame);
        Assert.Equal("help", console.inputField.text);
        Hold(KeyCode.DownArrow, Frame);
        Assert.Equal("warp", console.inputField.text);

        Hold(KeyCode.F1, Frame);
        Assert.False(console.consolePanel.activeSelf);

        Object.Destroy(console.gameObject);
        Engine.Step(Frame);
        string last = console.logText.text;
        Debug.Log("Console gone");
        Assert.Equal(last, console.logText.text);
    }
}
