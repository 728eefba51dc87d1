/*
 * Tests the options menu, the resolution list, the audio volume mapping, the single AudioManager
 * and a dropdown sample. Options are set through their UI controls, applied, and checked on
 * screen, quality and audio. The scene is then rebuilt over the same PlayerPrefs file to check
 * that the saved values load again after the first frame. Control finds options by child name
 * under the options panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : SceneTest
{
    private T Control<T>(string name)
    {
        // Find searches only the panel's direct children by name and returns null when a name is
        // missing.
        return Scene.MenuManager.optionsPanel.transform.Find(name).GetComponent<T>();
    }

    [Fact]
    public void OptionsApplyEachChangeSaveItAndComeBackOnTheNextStart()
    {
        Engine.Step(Frame);
        Scene.OptionsMenu.OpenOptionsMenu();
        Assert.True(Scene.MenuManager.optionsPanel.activeSelf);

        // Index 0 is 1280 × 720, the first entry in the resolution list checked in the next test.
        Control<TMP_Dropdown>("ResolutionDropdown").value = 0;
        Control<TMP_Dropdown>("QualityDropdown").value = 1;
        Control<Toggle>("FullscreenToggle").isOn = false;
        Control<Slider>("MasterVolumeSlider").value = 0.4f;
        Control<Slider>("MusicVolumeSlider").value = 0.3f;
        Control<Slider>("SFXVolumeSlider").value = 0.2f;
        // All the changes are applied together; applying also closes the options panel and shows
        // the main menu.
        Scene.OptionsMenu.ApplySettings();

        Assert.Equal(1280, Screen.width);
        Assert.Equal(720, Screen.height);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(0.4f, AudioListener.volume);
        Assert.False(Scene.MenuManager.optionsPanel.activeSelf);
        Assert.True(Scene.MenuManager.mainMenuPanel.activeSelf);

        // Build resets the engine but keeps this test's prefs file; before the first frame the
        // width is still the default 1920.
        Scene = Build(Port);
        Assert.Equal(1920, Screen.width);
        Engine.Step(Frame);
        // The saved resolution is applied during the first frame.
        Assert.Equal(1280, Screen.width);
        Assert.False(Screen.fullScreen);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(0.4f, AudioListener.volume);
        Assert.Equal(0, Control<TMP_Dropdown>("ResolutionDropdown").value);
        Assert.Equal(0.3f, Control<Slider>("MusicVolumeSlider").value);
        Assert.Equal(0.2f, Control<Slider>("SFXVolumeSlider").value);
    }

    [Fact]
    public void ResolutionsFitTheDisplayAndAreNamedByAspect()
    {
        Engine.Step(Frame);

        // Only resolutions that fit the display are listed.
        List<string> shown = Control<TMP_Dropdown>("ResolutionDropdown").options.ConvertAll(option => option.text);

        // Each ratio is reduced by the greatest common divisor: 1366 × 768 ÷ 2 gives 683:384, and
        // 1680 × 1050 ÷ 210 gives 8:5.
        Assert.Equal(new List<string>
        {
            "1280 x 720 (16:9)",
            "1366 x 768 (683:384)",
            "1600 x 900 (16:9)",
            "1680 x 1050 (8:5)",
            "1920 x 1080 (16:9)"
        }, shown);
        // Index 4, 1920 × 1080, is selected by default.
        Assert.Equal(4, Control<TMP_Dropdown>("ResolutionDropdown").value);
        Assert.Equal(QualitySettings.names.Length, Control<TMP_Dropdown>("QualityDropdown").options.Count);
    }

    [Fact]
    public void VolumesBecomeDecibelsAndOneAudioManagerSurvives()
    {
        Scene.AudioManager.SetMasterVolume(0.5f);
        Scene.AudioManager.SetMusicVolume(1f);
        Scene.AudioManager.SetSFXVolume(0.001f);

        Scene.AudioMixer.GetFloat("MasterVolume", out float master);
        Scene.AudioMixer.GetFloat("MusicVolume", out float music);
        Scene.AudioMixer.GetFloat("SFXVolume", out float sfx);
        // The expected values match 20 × log10 of the volume: 0.5 gives −6.0206 dB and 1 gives 0
        // dB.
        Assert.Equal(-6.0206f, master, 3);
        Assert.Equal(0f, music, 3);
        // The formula would give −60 dB for 0.001, but −80 is expected here.
        Assert.Equal(-80f, sfx);

        GameObject second = new GameObject("SecondAudio");
        second.AddComponent<AudioManager>();
        // One frame lets the second AudioManager be destroyed, leaving the scene's manager as
        // Instance.
        Engine.Step(Frame);
        Assert.True(second == null);
        Assert.Same(Scene.AudioManager, AudioManager.Instance);
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrAsksForASelection()
    {
        Transform panel = Scene.DropdownSample.transform;
        TextMeshProUGUI text = panel.Find("SampleText").GetComponent<TextMeshProUGUI>();

        Scene.DropdownSample.OnButtonClick();
        // With neither dropdown changed, clicking asks for a selection.
        Assert.Equal("Error: Please make a selection", text.text);

        panel.Find("DropdownWithoutPlaceholder").GetComponent<TMP_Dropdown>().value = 1;
        panel.Find("DropdownWithPlaceholder").GetComponent<TMP_Dropdown>().value = 2;
        Scene.DropdownSample.OnButtonClick();
        // Both dropdown values are shown, joined by a dash under a heading line.
        Assert.Equal("Selected values:\n1 - 2", text.text);
    }
}
