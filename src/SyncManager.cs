/*
 * Runs a timing calibration in which a beat clock, taken from the audio DSP time, drives note
 * spawning, tick sounds and press measurement. Update advances currentBeat, spawns a note every
 * second beat and queues one tick per beat four beats ahead, then sends Space to ProcessInput and
 * R to OnReset. ProcessInput turns a press into a signed offset in seconds and rejects it when it
 * strays from the median of the last three kept offsets. UpdateUI enables saving once there are
 * enough samples and a streak of accepted presses. OnSaveAndExit stores the filtered average and
 * loads the title scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class SyncManager : MonoBehaviour
{
    /// <summary>
    /// SyncNote reads currentBeat through this reference every frame, and Awake sets it, so notes
    /// spawned later find it.
    /// </summary>
    public static SyncManager instance;

    [Header("Settings")]
    public float bpm = 120f;
    public float noteSpeed = 3f;

    [Header("Sync Settings")]
    public int minSamplesForSave = 8;
    /// <summary>
    /// In seconds. A press farther than this from the recent median is shown as ignored, is not
    /// stored and resets the good streak.
    /// </summary>
    public float outlierThreshold = 0.15f;

    [Header("References")]
    public GameObject notePrefab;
    public Transform spawnPoint;
    public Transform hitLine;
    public AudioSource audioSource;
    public AudioClip tickSound;

    [Header("UI")]
    public TextMeshProUGUI offsetText;
    public Slider offsetSlider;
    public TextMeshProUGUI infoText;
    public Button saveButton;
    public Button resetButton; // 리셋 버튼

    /// <summary>
    /// This is the fractional beat count since dspStartTime, and it is negative during the lead-in.
    /// </summary>
    [HideInInspector] public float currentBeat;
    private double dspStartTime;
    private double secPerBeat;

    /// <summary>
    /// Spawning steps by two, so notes target beats 1, 3, 5 and so on, while the sound steps by one
    /// and ticks every beat.
    /// </summary>
    private int nextSpawnBeat = 1;
    private int nextSoundBeat = 1;
    private List<float> offsetHistory = new List<float>();
    private int consecutiveGoodInputs = 0;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        secPerBeat = 60.0 / bpm;
        // The one-second lead-in delays the first beat: at 120 bpm secPerBeat is 0.5, so beat 1
        // falls 1.5 s after Start, and currentBeat starts near -2.
        dspStartTime = AudioSettings.dspTime + 1.0f;

        audioSource.clip = tickSound;
        audioSource.playOnAwake = false;

        saveButton.interactable = false;
        saveButton.onClick.AddListener(OnSaveAndExit);
        
        if (resetButton != null)
        {
            resetButton.onClick.AddListener(OnReset);
        }

        infoText.text = "Please Press SPACE key!\n(Press R to reset if needed)";
    }

    void Update()
    {
        double currentDspTime = AudioSettings.dspTime;
        double elapsedSec = currentDspTime - dspStartTime;
        
        currentBeat = (float)(elapsedSec / secPerBeat);

        // A note spawns four beats before its target so it has time to fall onto the hit line on
        // that beat.
        if (currentBeat >= nextSpawnBeat - 4f)
        {
            SpawnNote(nextSpawnBeat);
            nextSpawnBeat += 2;
        }

        // --- 사운드 예약 로직 ---
        if (currentBeat >= nextSoundBeat - 4f)
        {
            double scheduledTime = dspStartTime + nextSoundBeat * secPerBeat;
            double timeToPlay = scheduledTime - AudioSettings.dspTime;

            // A tick due in under 0.1 s, or already past, plays at once; otherwise a coroutine
            // waits for the DSP clock.
            if (timeToPlay < 0.1)
            {
                audioSource.PlayOneShot(tickSound);
            }
            else
            {
                StartCoroutine(PlayTickAtTime(scheduledTime));
            }
            nextSoundBeat++;
        }

        if (Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            ProcessInput();
        }
        
        // R키로 리셋 (키보드)
        if (Keyboard.current.rKey.wasPressedThisFrame)
        {
            OnReset();
        }
    }

    void SpawnNote(int beat)
    {
        GameObject obj = Instantiate(notePrefab, spawnPoint.position, Quaternion.identity);
        SyncNote note = obj.GetComponent<SyncNote>();
        note.Initialize(beat, noteSpeed, hitLine.position.y);
    }

    /// <summary>
    /// Checks the DSP clock once per frame and plays when within 10 ms of the target, so the tick
    /// lands on the first frame after that point.
    /// </summary>
    IEnumerator PlayTickAtTime(double scheduledTime)
    {
        while (AudioSettings.dspTime < scheduledTime - 0.01)
        {
            yield return null;
        }
        audioSource.PlayOneShot(tickSound);
    }

    void ProcessInput()
    {
        // The offset is measured against the nearest whole beat, whether or not a note targets it.
        // At 120 bpm, currentBeat 4.9 rounds to 5, giving -0.1 beat × 0.5 s = -0.05 s (early).
        float nearestBeat = Mathf.Round(currentBeat);
        float diffBeats = currentBeat - nearestBeat;
        
        if (Mathf.Abs(diffBeats) > 1.9f) return;

        float offsetSec = diffBeats * (float)secPerBeat;
        
        bool isOutlier = false;
        // Filtering starts only once three offsets are kept, so the first three presses are always
        // accepted and form the reference.
        if (offsetHistory.Count >= 3)
        {
            // The window is the last three kept values, and rejected presses are never added, so
            // only accepted input moves it.
            List<float> recentValues = offsetHistory.Skip(Mathf.Max(0, offsetHistory.Count - 3)).ToList();
            float median = GetMedian(recentValues);
            
            if (Mathf.Abs(offsetSec - median) > outlierThreshold)
            {
                isOutlier = true;
                consecutiveGoodInputs = 0;
            }
        }

        if (!isOutlier)
        {
            offsetHistory.Add(offsetSec);
            consecutiveGoodInputs++;
        }

        // Rejected presses are still shown, and each press removes the nearest note.
        UpdateUI(offsetSec, isOutlier);
        FindClosestNoteAndDestroy();
        
        // The slider shows at most ±200 ms.
        offsetSlider.value = Mathf.Clamp(offsetSec, -0.2f, 0.2f);
    }

    /// <summary>
    /// An even count averages the middle two values, so {0.02, 0.04} gives 0.03, and an empty list
    /// gives 0.
    /// </summary>
    float GetMedian(List<float> values)
    {
        if (values.Count == 0) return 0;
        var sorted = values.OrderBy(x => x).ToList();
        int mid = sorted.Count / 2;
        if (sorted.Count % 2 == 0)
            return (sorted[mid-1] + sorted[mid]) / 2f;
        return sorted[mid];
    }

    /// <summary>
    /// Under three samples this returns the plain mean. LINQ Average throws on an empty list, which
    /// is why both callers check the count first.
    /// </summary>
    float GetFilteredAverage()
    {
        if (offsetHistory.Count < 3)
        {
            return offsetHistory.Average();
        }

        // Uses a 1.5×IQR fence. With the eight sorted values -0.03, -0.02, -0.01, 0, 0.01, 0.02,
        // 0.03, 0.2, q1 = sorted[2] = -0.01 and q3 = sorted[6] = 0.03, so the bounds are
        // -0.07..0.09 and 0.2 is dropped.
        var sorted = offsetHistory.OrderBy(x => x).ToList();
        int q1Index = sorted.Count / 4;
        int q3Index = sorted.Count * 3 / 4;
        float q1 = sorted[q1Index];
        float q3 = sorted[q3Index];
        float iqr = q3 - q1;
        float lowerBound = q1 - 1.5f * iqr;
        float upperBound = q3 + 1.5f * iqr;

        var filtered = offsetHistory.Where(x => x >= lowerBound && x <= upperBound).ToList();
        
        if (filtered.Count == 0) return offsetHistory.Average();
        return filtered.Average();
    }

    void FindClosestNoteAndDestroy()
    {
        SyncNote[] allNotes = FindObjectsByType<SyncNote>(FindObjectsSortMode.None);
        float closestDiff = 100f;
        SyncNote closestNote = null;

        foreach (var note in allNotes)
        {
            float diff = Mathf.Abs(note.transform.position.y - hitLine.position.y);
            if (diff < closestDiff)
            {
                closestDiff = diff;
                closestNote = note;
            }
        }

        // A note is removed only if it lies within 1.5 world units of the hit line, so a press
        // with no nearby note removes nothing.
        if (closestNote != null && closestDiff < 1.5f)
        {
            Destroy(closestNote.gameObject);
        }
    }

    void UpdateUI(float lastOffset, bool isOutlier)
    {
        if (offsetHistory.Count == 0)
        {
            offsetText.text = "Waiting for input...";
            return;
        }

        float filteredAvg = GetFilteredAverage();
        float simpleAvg = offsetHistory.Average();

        string signAvg = filteredAvg >= 0 ? "+" : "";
        string statusMsg = isOutlier ? " [IGNORED]" : "";
        
        offsetText.text = $"Filtered Avg: {signAvg}{(filteredAvg * 1000):F0} ms\n" +
                         $"Current: {(lastOffset * 1000):F0} ms{statusMsg}\n" +
                         $"Samples: {offsetHistory.Count} (Good streak: {consecutiveGoodInputs})";

        // Save unlocks after minSamplesForSave kept samples and three accepted presses in a row.
        // Nothing here disables it again; only OnReset does.
        if (offsetHistory.Count >= minSamplesForSave && consecutiveGoodInputs >= 3)
        {
            saveButton.interactable = true;
            infoText.text = "Nice! Sync calibration complete.\nPress Save or continue for better accuracy.";
        }
        else if (offsetHistory.Count > 0)
        {
            int remaining = Mathf.Max(0, minSamplesForSave - offsetHistory.Count);
            infoText.text = $"Keep going! {remaining} more inputs needed.\n(Press R to reset if something went wrong)";
        }
    }

    // ★ 리셋 함수
    public void OnReset()
    {
        // Clears the samples but not the beat clock or the notes already falling, so the beat
        // continues without a break.
        offsetHistory.Clear();
        consecutiveGoodInputs = 0;
        saveButton.interactable = false;
        infoText.text = "Reset! Start over with SPACE key.";
        offsetText.text = "Waiting for input...";
        offsetSlider.value = 0;
    }

    public void OnSaveAndExit()
    {
        // With no samples, syncOffset stays as it was and the title scene still loads. A positive
        // saved value, in seconds, means late presses.
        if (offsetHistory.Count > 0)
        {
            float finalOffset = GetFilteredAverage();
            
            if (GlobalData.instance != null)
            {
                GlobalData.instance.syncOffset = finalOffset;
            }
            
            Debug.Log($"Sync saved: {finalOffset * 1000:F2} ms (from {offsetHistory.Count} samples)");
        }
        SceneManager.LoadScene("TitleScene");
    }
}
