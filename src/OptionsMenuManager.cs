/*
 * Builds an options screen whose controls apply display, quality and audio choices and save them
 * to PlayerPrefs, then restores those choices on startup. Start runs InitializeUI before
 * LoadSavedSettings because the saved resolution is looked up in commonResolutions, which
 * SetupResolutionDropdown fills. InitializeUI wires each assigned control's onValueChanged to a
 * setter, so a change is applied and saved at once. ApplySettings runs the resolution, fullscreen
 * and quality setters again from the current control values and then closes the panel. Because the
 * listeners are attached before loading, restoring a value that differs from a control's current
 * value also fires that control's setter, which saves it again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class OptionsMenuManager : MonoBehaviour
{
    [Header("Menu References")]
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject mainMenuPanel;
    
    [Header("UI Controls")]
    [SerializeField] private TMP_Dropdown resolutionDropdown;
    [SerializeField] private Toggle fullscreenToggle;
    [SerializeField] private Slider masterVolumeSlider;
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private Slider sfxVolumeSlider;
    [SerializeField] private TMP_Dropdown graphicsQualityDropdown;
    
    // Resolution options
    private List<DisplayResolution> commonResolutions = new List<DisplayResolution>();
    /// <summary>
    /// Index into commonResolutions of the entry that matches the current screen size. It is set
    /// while the dropdown is built and updated when a saved resolution is found in the list.
    /// </summary>
    private int currentResolutionIndex = 0;
    
    // PlayerPrefs keys
    private const string PREFS_FULLSCREEN = "fullscreen";
    /// <summary>
    /// Width and height are saved under separate keys, and LoadSavedSettings restores them only
    /// when both keys exist.
    /// </summary>
    private const string PREFS_RESOLUTION_WIDTH = "resolution_width";
    private const string PREFS_RESOLUTION_HEIGHT = "resolution_height";
    private const string PREFS_GRAPHICS_QUALITY = "graphics_quality";
    /// <summary>
    /// Volumes are saved as floats exactly as the sliders report them. Quality is saved as an int
    /// level, and fullscreen as 1 or 0.
    /// </summary>
    private const string PREFS_MASTER_VOLUME = "master_volume";
    private const string PREFS_MUSIC_VOLUME = "music_volume";
    private const string PREFS_SFX_VOLUME = "sfx_volume";
    
    private void Start()
    {
        // Initialize UI
        InitializeUI();
        
        // Load saved settings
        LoadSavedSettings();
    }
    
    private void InitializeUI()
    {
        // Setup resolution dropdown
        SetupResolutionDropdown();
        
        // Add listeners to UI elements
        if (fullscreenToggle != null)
        {
            fullscreenToggle.onValueChanged.AddListener(SetFullscreen);
        }
        
        if (masterVolumeSlider != null)
        {
            masterVolumeSlider.onValueChanged.AddListener(SetMasterVolume);
        }
        
        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.onValueChanged.AddListener(SetMusicVolume);
        }
        
        if (sfxVolumeSlider != null)
        {
            sfxVolumeSlider.onValueChanged.AddListener(SetSFXVolume);
        }
        
        // Setup graphics quality dropdown
        SetupGraphicsQualityDropdown();
    }
    
    private void SetupResolutionDropdown()
    {
        // Return early if dropdown isn't assigned
        if (resolutionDropdown == null)
        {
            return;
        }
        
        // Get available resolutions
        RefreshRate refreshRate = Screen.currentResolution.refreshRateRatio;
        
        // Common resolutions list - ordered from lowest to highest
        Vector2Int[] resolutions = new Vector2Int[]
        {
            new Vector2Int(1280, 720),
            new Vector2Int(1366, 768),
            new Vector2Int(1600, 900),
            new Vector2Int(1920, 1080),
            new Vector2Int(2560, 1440),
            new Vector2Int(3840, 2160),
            // Ultrawide resolutions
            new Vector2Int(1680, 1050),  // 16:10
            new Vector2Int(1920, 1200),  // 16:10
            new Vector2Int(2560, 1080),  // 21:9
            new Vector2Int(3440, 1440),  // 21:9
            new Vector2Int(3840, 1080),  // 32:9 (Super Ultrawide)
            new Vector2Int(5120, 1440)   // 32:9 (Super Ultrawide)
        };
        
        // Clearing first means a rebuild does not add duplicate entries.
        commonResolutions.Clear();
        
        foreach (var resolution in resolutions)
        {
            // Only add resolutions that are equal to or smaller than native
            if (resolution.x <= Screen.currentResolution.width && resolution.y <= Screen.currentResolution.height)
            {
                DisplayResolution res = new DisplayResolution(resolution.x, resolution.y, refreshRate);
                commonResolutions.Add(res);
            }
        }
        
        // Ensure current resolution is included
        bool nativeFound = false;
        // Screen.width and Screen.height give the current window or screen size, which can differ
        // from the monitor's currentResolution in windowed mode. That size is appended if it is
        // missing, so the dropdown can always show the active setting.
        foreach (var resolution in commonResolutions)
        {
            if (resolution.width == Screen.width && resolution.height == Screen.height)
            {
                nativeFound = true;
                break;
            }
        }
        
        if (!nativeFound)
        {
            DisplayResolution nativeRes = new DisplayResolution(Screen.width, Screen.height, Screen.currentResolution.refreshRateRatio);
            commonResolutions.Add(nativeRes);
        }
        
        // Sort resolutions from lowest to highest
        commonResolutions.Sort((a, b) => (a.width * a.height).CompareTo(b.width * b.height));
        
        // Clear dropdown
        resolutionDropdown.ClearOptions();
        // The list has just been sorted by width times height. For example, 1680x1050 (1,764,000
        // pixels) comes before 1920x1080 (2,073,600 pixels), so aspect ratios are mixed, and
        // entries with equal area may come out in either order.
        List<string> options = new List<string>();
        
        // Add resolutions to dropdown
        for (int i = 0; i < commonResolutions.Count; i++)
        {
            string aspectRatio = GetAspectRatioString(commonResolutions[i].width, commonResolutions[i].height);
            string option = string.Format("{0} x {1} ({2})", commonResolutions[i].width, commonResolutions[i].height, aspectRatio);
            options.Add(option);
            
            // Check if this is the current resolution
            if (commonResolutions[i].width == Screen.width && commonResolutions[i].height == Screen.height)
            {
                // The current size was added above if it was missing, so exactly one entry matches
                // here and currentResolutionIndex ends up pointing at the active size.
                currentResolutionIndex = i;
            }
        }
        
        // Options are added in list order, so a dropdown index is also an index into
        // commonResolutions.
        resolutionDropdown.AddOptions(options);
        // The value is assigned before the listener is added below, so this initial selection does
        // not call SetResolution.
        resolutionDropdown.value = currentResolutionIndex;
        resolutionDropdown.RefreshShownValue();
        
        // Add listener
        resolutionDropdown.onValueChanged.AddListener(SetResolution);
    }
    
    // Helper to calculate and return aspect ratio as a string
    private string GetAspectRatioString(int width, int height)
    {
        // GCD reduces the pair: 1920x1080 has a GCD of 120 and gives 16:9, 1366x768 has a GCD of 2
        // and gives 683:384, and 1680x1050 has a GCD of 210 and gives 8:5.
        int gcdValue = GCD(width, height);
        int w = width / gcdValue;
        int h = height / gcdValue;
        
        // Special cases for common ratios
        if (w == 16 && h == 9) return "16:9";
        if (w == 16 && h == 10) return "16:10";
        if (w == 21 && h == 9) return "21:9";
        if (w == 32 && h == 9) return "32:9";
        if (w == 4 && h == 3) return "4:3";
        
        // Any other reduced pair is printed as it is; for example, 2560x1080 gives 64:27 and
        // 3440x1440 gives 43:18.
        return $"{w}:{h}";
    }
    
    // Helper to calculate greatest common divisor
    private int GCD(int a, int b)
    {
        // Euclid's algorithm. For GCD(1920, 1080) the pair moves through (1080, 840), (840, 240),
        // (240, 120) and (120, 0), returning 120. The result is never zero when both inputs are
        // positive.
        while (b != 0)
        {
            int temp = b;
            b = a % b;
            a = temp;
        }
        return a;
    }
    
    private void SetupGraphicsQualityDropdown()
    {
        // Return early if dropdown isn't assigned
        if (graphicsQualityDropdown == null)
        {
            return;
        }
        
        // Clear dropdown
        graphicsQualityDropdown.ClearOptions();
        
        // Add quality levels
        List<string> options = new List<string>(QualitySettings.names);
        // Entries follow the order of QualitySettings.names, so a dropdown index is also a quality
        // level index.
        graphicsQualityDropdown.AddOptions(options);
        
        // Set current quality level
        graphicsQualityDropdown.value = QualitySettings.GetQualityLevel();
        graphicsQualityDropdown.RefreshShownValue();
        
        // Add listener
        graphicsQualityDropdown.onValueChanged.AddListener(SetGraphicsQuality);
    }
    
    // Resolution settings
    public void SetResolution(int resolutionIndex)
    {
        // Out-of-range indices are ignored, which also covers an empty list.
        if (resolutionIndex < 0 || resolutionIndex >= commonResolutions.Count)
        {
            return;
        }
        
        DisplayResolution resolution = commonResolutions[resolutionIndex];
        // Keeps the current fullscreen state: any fullscreen mode becomes ExclusiveFullScreen, and
        // anything else becomes Windowed. The entry's stored refresh rate is passed along as well.
        FullScreenMode fullscreenMode = Screen.fullScreen ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed;
        
        // Set the resolution
        Screen.SetResolution(resolution.width, resolution.height, fullscreenMode, resolution.refreshRateRatio);
        
        Debug.Log($"Resolution set to: {resolution.width}x{resolution.height}");
        
        // Save the setting
        PlayerPrefs.SetInt(PREFS_RESOLUTION_WIDTH, resolution.width);
        // Each setter calls PlayerPrefs.Save right away, so a change does not wait for the
        // application to quit before it is written.
        PlayerPrefs.SetInt(PREFS_RESOLUTION_HEIGHT, resolution.height);
        PlayerPrefs.Save();
    }
    
    // Graphics settings
    public void SetFullscreen(bool isFullscreen)
    {
        FullScreenMode targetMode = isFullscreen ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed;
        Screen.fullScreenMode = targetMode;
        Debug.Log($"Fullscreen mode: {targetMode}");
        
        // Save the setting
        PlayerPrefs.SetInt(PREFS_FULLSCREEN, isFullscreen ? 1 : 0);
        PlayerPrefs.Save();
    }
    
    // Audio settings
    public void SetMasterVolume(float volume)
    {
        // Set master volume to completely control audio for now
        AudioListener.volume = volume;
        // AudioListener.volume scales all audio output, so this one slider controls everything
        // that is heard.
        Debug.Log($"Master Volume: {volume}");
        
        // Save the setting
        PlayerPrefs.SetFloat(PREFS_MASTER_VOLUME, volume);
        PlayerPrefs.Save();
    }
    
    public void SetMusicVolume(float volume)
    {
        // Music and SFX values are only logged and stored; nothing here changes their playback.
        Debug.Log($"Music Volume: {volume}");
        
        // Save the setting
        PlayerPrefs.SetFloat(PREFS_MUSIC_VOLUME, volume);
        PlayerPrefs.Save();
    }
    
    public void SetSFXVolume(float volume)
    {
        Debug.Log($"SFX Volume: {volume}");
        
        // Save the setting
        PlayerPrefs.SetFloat(PREFS_SFX_VOLUME, volume);
        PlayerPrefs.Save();
    }
    
    public void SetGraphicsQuality(int qualityIndex)
    {
        // qualityIndex must lie within QualitySettings.names, because the log line below indexes
        // that array.
        QualitySettings.SetQualityLevel(qualityIndex);
        Debug.Log($"Graphics Quality: {QualitySettings.names[qualityIndex]}");
        
        // Save the setting
        PlayerPrefs.SetInt(PREFS_GRAPHICS_QUALITY, qualityIndex);
        PlayerPrefs.Save();
    }
    
    // Open the options menu from the main menu
    public void OpenOptionsMenu()
    {
        // Both panels are null-checked, so either one may be left unassigned.
        if (mainMenuPanel != null)
        {
            mainMenuPanel.SetActive(false);
        }
        
        if (optionsPanel != null)
        {
            optionsPanel.SetActive(true);
        }
    }
    
    // Close the options menu and return to main menu
    public void CloseOptionsMenu()
    {
        if (optionsPanel != null)
        {
            optionsPanel.SetActive(false);
        }
        
        if (mainMenuPanel != null)
        {
            mainMenuPanel.SetActive(true);
        }
    }
    
    // Apply and save settings - called by an "Apply" button
    public void ApplySettings()
    {
        // Apply all current UI settings
        if (resolutionDropdown != null)
        {
            // SetResolution runs before SetFullscreen, so it uses the fullscreen state from before
            // this apply; the toggle's mode is then set by the next call.
            SetResolution(resolutionDropdown.value);
        }
        
        if (fullscreenToggle != null)
        {
            SetFullscreen(fullscreenToggle.isOn);
        }
        
        if (graphicsQualityDropdown != null)
        {
            SetGraphicsQuality(graphicsQualityDropdown.value);
        }
        
        // Close the options menu after applying
        CloseOptionsMenu();
        
        Debug.Log("Settings applied and saved");
    }
    
    // Load saved settings
    private void LoadSavedSettings()
    {
        // Fullscreen
        if (PlayerPrefs.HasKey(PREFS_FULLSCREEN))
        {
            // Fullscreen is restored first, and the resolution step below passes Screen.fullScreen
            // on to Screen.SetResolution.
            bool isFullscreen = PlayerPrefs.GetInt(PREFS_FULLSCREEN) == 1;
            Screen.fullScreen = isFullscreen;
            
            if (fullscreenToggle != null)
            {
                // Setting isOn to a different value fires the toggle's onValueChanged, so
                // SetFullscreen runs and saves again.
                fullscreenToggle.isOn = isFullscreen;
            }
        }
        
        // Resolution
        if (PlayerPrefs.HasKey(PREFS_RESOLUTION_WIDTH) && PlayerPrefs.HasKey(PREFS_RESOLUTION_HEIGHT))
        {
            int width = PlayerPrefs.GetInt(PREFS_RESOLUTION_WIDTH);
            int height = PlayerPrefs.GetInt(PREFS_RESOLUTION_HEIGHT);
            
            // Find matching resolution in our list
            for (int i = 0; i < commonResolutions.Count; i++)
            {
                // If the saved size is not in the list, the dropdown keeps its current index, but
                // the saved size is still applied below.
                if (commonResolutions[i].width == width && commonResolutions[i].height == height)
                {
                    currentResolutionIndex = i;
                    if (resolutionDropdown != null)
                    {
                        // A changed value fires SetResolution through the listener, which applies
                        // and saves this entry together with its stored refresh rate.
                        resolutionDropdown.value = i;
                    }
                    break;
                }
            }
            
            // Apply resolution
            Screen.SetResolution(width, height, Screen.fullScreen);
        }
        
        // Graphics quality
        if (PlayerPrefs.HasKey(PREFS_GRAPHICS_QUALITY))
        {
            int qualityIndex = PlayerPrefs.GetInt(PREFS_GRAPHICS_QUALITY);
            QualitySettings.SetQualityLevel(qualityIndex);
            
            if (graphicsQualityDropdown != null)
            {
                // A changed dropdown value also fires SetGraphicsQuality, which sets the same
                // level again and saves it.
                graphicsQualityDropdown.value = qualityIndex;
            }
        }
        
        // Audio settings
        if (PlayerPrefs.HasKey(PREFS_MASTER_VOLUME))
        {
            float volume = PlayerPrefs.GetFloat(PREFS_MASTER_VOLUME);
            AudioListener.volume = volume;
            if (masterVolumeSlider != null)
            {
                // A changed slider value fires SetMasterVolume, which reapplies and saves the
                // volume.
                masterVolumeSlider.value = volume;
            }
        }
        
        // Music and SFX only restore their slider values, and a changed value fires their setters;
        // no audio level is set here.
        if (PlayerPrefs.HasKey(PREFS_MUSIC_VOLUME) && musicVolumeSlider != null)
        {
            musicVolumeSlider.value = PlayerPrefs.GetFloat(PREFS_MUSIC_VOLUME);
        }
        
        if (PlayerPrefs.HasKey(PREFS_SFX_VOLUME) && sfxVolumeSlider != null)
        {
            sfxVolumeSlider.value = PlayerPrefs.GetFloat(PREFS_SFX_VOLUME);
        }
        
        Debug.Log("Loaded saved settings");
    }
    
    // Helper class to store resolution info
    private class DisplayResolution
    {
        /// <summary>
        /// Plain data holder. refreshRateRatio is the monitor's refresh rate captured when the list
        /// was built, and it is later passed to Screen.SetResolution.
        /// </summary>
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;
        
        public DisplayResolution(int w, int h, RefreshRate refresh)
        {
            width = w;
            height = h;
            refreshRateRatio = refresh;
        }
    }
}
