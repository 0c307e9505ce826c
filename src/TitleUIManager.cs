/*
 * Runs the title screen as panels. Any key moves from the start panel to song selection, and
 * SelectSong fills the detail panel and stores the song key. Enter then loads the game scene with
 * that key. Escape toggles the settings panel, which is filled from GlobalData on open, writes
 * slider changes straight back, and saves on close.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TitleUIManager : MonoBehaviour
{
    [Header("Panels")]
    public GameObject startPanel;
    public GameObject selectPanel;
    public GameObject detailPanel;
    public GameObject settingPanel;

    private bool isSelectMode = false;
    public static TitleUIManager instance;

    public Image coverViewer;
    public TextMeshProUGUI songTitleText;
    public TextMeshProUGUI descriptionText;

    private bool hasSelectedSong = false;
    private string selectedSongName;

    [Header("Settings UI")]
    public Slider volumeSlider;
    public TextMeshProUGUI volumeText;
    public TextMeshProUGUI offsetText;
    public Slider speedSlider;
    public TextMeshProUGUI speedText;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        startPanel.SetActive(true);
        selectPanel.SetActive(false);
        settingPanel.SetActive(false);
    }

    void Update()
    {
        // Runs only once, because isSelectMode is never cleared.
        if (!isSelectMode && Keyboard.current.anyKey.wasPressedThisFrame)
        {
            isSelectMode = true;
            startPanel.SetActive(false);
            selectPanel.SetActive(true);
        }

        // Enter works only after SelectSong has run. selectedSongName holds its first argument, not the
        // display title.
        if (isSelectMode && hasSelectedSong == true && Keyboard.current.enterKey.wasPressedThisFrame)
        {
            StartGame(selectedSongName);
        }
        // Escape toggles settings from any panel, including the start panel.
        if(Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (settingPanel.activeSelf)
                CloseSetting();
            else OpenSetting();
        }
    }

    public void StartGame(string songName)
    {
        GlobalData.instance.selectedSongName = songName;
        SceneManager.LoadScene("GameScene");
    }

    public void OnClickExit()
    {
        Application.Quit();
    }

    public void SelectSong(string chartName, string songTitle, Sprite cover, int bpm, string artist, string chartist, int difficulty, float normalper, float wheelper, float longper, float fastper, int length)
    {
        hasSelectedSong = true;
        detailPanel.SetActive(true);
        selectedSongName = chartName;

        // Length is in seconds, and seconds are not zero-padded, so 125 shows as 2:5.
        int min = length / 60;
        int sec = length % 60;
        coverViewer.sprite = cover;
        songTitleText.text = songTitle;
        descriptionText.text = $"{bpm}\n{difficulty}\n{min}:{sec}";
    }

    public void OnVolumeSliderChangeed(float value)
    {
        GlobalData.instance.masterVolume = value;
        // Volume runs from 0 to 1 and shows as a truncated percent, so 0.755 shows 75.
        volumeText.text = $"{(int)(GlobalData.instance.masterVolume*100)}";
    }

    public void OnSpeedSliderChangeed(float value)
    {
        GlobalData.instance.noteSpeed = value;
        speedText.text = $"{GlobalData.instance.noteSpeed}";
    }

    public void OpenSetting()
    {
        // Setting the slider values can fire their change handlers, which write the same values
        // back.
        offsetText.text = $"{GlobalData.instance.syncOffset}ms";
        volumeText.text = $"{(int)(GlobalData.instance.masterVolume * 100)}";
        volumeSlider.value = GlobalData.instance.masterVolume;
        speedText.text = $"{GlobalData.instance.noteSpeed}";
        speedSlider.value = GlobalData.instance.noteSpeed;
        settingPanel.SetActive(true);
    }

    public void CloseSetting()
    {
        settingPanel.SetActive(false);
        // Settings are saved only when the panel closes, not on each slider change.
        GlobalData.instance.SaveSettings();
    }

    public void GoToOffsetSettingScene()
    {
        SceneManager.LoadScene("SyncScene");
    }
}
