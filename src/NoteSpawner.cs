/*
 * Loads a chart as CSV text, turns each note row into a NoteData, and releases those notes in beat
 * order while the song plays. Init reads the BPM and offset and starts the Conductor before any
 * note row is parsed, then sorts the parsed list by beat. Update walks the sorted list with two
 * cursors that only move forward. One cursor fires warning on and off rows once their beat is
 * reached, and the other spawns every remaining row four beats ahead. SpawnNote picks the anchor,
 * pool key and judgment lane, then hands the object to Note.Initialize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// One chart row. duration is in beats and stays 0 for a row with no end beat.
/// </summary>
[Serializable]
public class NoteData
{
    public float beat;
    public float duration;
    public string lane;
    public string attribute; // 속성 정보
}

public class NoteSpawner : MonoBehaviour
{

    //이 친구한테 모든 데이터가 리스트 안에 담겨 있음
    private List<NoteData> allNotes = new List<NoteData>();


    [Header("Chart Setting")]
    public string songName; // 예: "test" (Resources/Charts/test)

    /// <summary>
    /// keyLaneAnchors is indexed by the numeric lane string, so lane "2" spawns at element 2.
    /// </summary>
    [Header("Spawn Anchors")]
    public Transform[] keyLaneAnchors; // 키노트 생성 지점
    public Transform wheelLaneAnchor;  // 비트레인 생성 지점

    /// <summary>
    /// A row with attribute "4" switches a warning on and a row with attribute "3" switches it off,
    /// matched by lanes "W1" to "W4".
    /// </summary>
    [Header("Effects")]
    public GameObject warningEffect_1; // 첫 번째 비트레인 경고
    public GameObject warningEffect_2; // 두 번째 비트레인 경고
    public GameObject warningEffect_3;
    public GameObject warningEffect_4;

    // 현재 생성 및 시각효과 처리 위치
    int spawnIndex = 0;
    /// <summary>
    /// triggerIndex counts the rows the song has already reached, and spawnIndex counts the rows
    /// already spawned. Both are positions in the sorted allNotes.
    /// </summary>
    int triggerIndex = 0;

    // GameManager가 곡 시작 시 호출
    public void Init()
    {
        string csvText = "";
        songName = GlobalData.instance.selectedSongName;

        // 실행 파일 기준 상대 경로로 외부 파일 찾기
        // Unity의 dataPath는 '프로젝트명_Data' 폴더 안이므로, 부모 폴더(..)로 나간 뒤 Charts 폴더 탐색
        string filePath = Application.dataPath + "/../Charts/" + songName + ".csv";
        filePath = Path.GetFullPath(filePath); // "Folder/../" 같은 경로를 보기 좋게 정리

        // The external Charts folder sits next to the build's data folder. Resources is used only
        // when no file exists there.
        if (File.Exists(filePath))
        {
            Debug.Log($"외부 채보 파일을 로드합니다: {filePath}");
            csvText = File.ReadAllText(filePath);
        }
        else
        {
            Debug.Log($"외부 파일이 없어 내부 Resources를 로드합니다: {songName}");

            // 외부에 없으면 기존처럼 Resources 확인 (백업 플랜)
            TextAsset internalFile = Resources.Load<TextAsset>("Charts/" + songName);
            if (internalFile != null) csvText = internalFile.text;
            else
            {
                Debug.LogError("채보 파일을 찾을 수 없습니다! (외부/내부 모두 없음)");
                return;
            }
        }

        // 파싱 로직
        string[] lines = csvText.Replace("\r", "").Split('\n');

        // 1. 헤더와 2. 정보 줄만 처리
        string infoLine = lines[1].Trim();
        // Row 0 is a header and row 1 holds "bpm,offset". The Conductor starts here, before any
        // note row is read, and an info row that fails to parse ends Init with no notes loaded.
        try
        {
            string[] infoParts = infoLine.Split(',');
            Conductor.instance.SetBPM(float.Parse(infoParts[0], CultureInfo.InvariantCulture));
            Conductor.instance.musicOffset = float.Parse(infoParts[1], CultureInfo.InvariantCulture);
            Conductor.instance.StartGame();
        }
        catch (Exception e)
        {
            Debug.LogError($"정보를 불러오던 도중 에러 발생 -> {e.Message}");
            return;
        }

        // 3. 4번째 줄부터 실제 노트 데이터
        for (int i = 3; i < lines.Length; i++)
        {
            // Row 2 is skipped, and notes start at row 3. A row that fails to parse is logged and
            // skipped, and the rest are still read.
            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line)) continue;

            try
            {
                string[] parts = line.Split(',');
                NoteData data = new NoteData();
                // Rows look like "beat[_end],lane,attribute". A first field of "8_10" gives beat 8
                // and a duration of 2, while "8" alone gives a duration of 0.
                string[] beatSplit = parts[0].Split('_');
                data.beat = float.Parse(beatSplit[0], CultureInfo.InvariantCulture);

                if (beatSplit.Length > 1)
                {
                    float endBeat = float.Parse(beatSplit[1], CultureInfo.InvariantCulture);
                    data.duration = endBeat - data.beat;
                }
                else
                {
                    data.duration = 0; 
                }

                data.lane = parts[1];
                data.attribute = parts[2];
                allNotes.Add(data);
            }
            catch (Exception e)
            {
                Debug.LogError($"{i}번째 줄 파싱 에러: {line} / {e.Message}");
            }
        }
        // Both cursors in Update rely on this ascending order, so the chart may list its rows in
        // any order.
        allNotes.Sort((a, b) => a.beat.CompareTo(b.beat));
    }

    void Update()
    {

        // 곡 정지 시 모든 경고 방지
        if (!Conductor.instance.musicSource.isPlaying) return;

       
        float nowBeat = Conductor.instance.songPositionInBeats;
        // Example: at beat 12, every unspawned row up to beat 16 is spawned this frame. Initialize
        // then places each note by its remaining beats, so spawning early does not shift its
        // timing.
        float spawnThresholdBeat = nowBeat + 4f;
        // Warning rows fire only once the song reaches their beat, not four beats early.
        while (triggerIndex < allNotes.Count && allNotes[triggerIndex].beat <= nowBeat)
        {
            NoteData currentData = allNotes[triggerIndex];
            
            if (currentData.attribute == "4") 
            {
                //"W1"~"W4" 라인에 경고 활성화
                if (currentData.lane == "W1")
                {
                    warningEffect_1.SetActive(true);
                }
                if (currentData.lane == "W2")
                {
                    warningEffect_2.SetActive(true);
                }

                if (currentData.lane == "W3")
                {
                    warningEffect_3.SetActive(true);
                }
                if (currentData.lane == "W4")
                {
                    warningEffect_4.SetActive(true);
                }
            }

            if (currentData.attribute == "3") 
            {
                //"W1" 라인에 경고 비활성화
                if (currentData.lane == "W1")
                {
                    warningEffect_1.SetActive(false);
                }
                //"W2" 라인에 경고 비활성화
                if (currentData.lane == "W2")
                {
                    warningEffect_2.SetActive(false);
                }
                if (currentData.lane == "W3")
                {
                    warningEffect_3.SetActive(false);
                }
                if (currentData.lane == "W4")
                {
                    warningEffect_4.SetActive(false);
                }
            }
            triggerIndex++;
        }
        // --- 2. 노트 생성 ---
        while (spawnIndex < allNotes.Count && allNotes[spawnIndex].beat <= spawnThresholdBeat)
        {
            NoteData data = allNotes[spawnIndex];

            // Warning rows are skipped here, so they never become notes.
            if (data.attribute != "3" && data.attribute != "4")
            {
                SpawnNote(data);
            }
            spawnIndex++;
        }
    }

    void SpawnNote(NoteData data)
    {
        int laneIdx;
        // Attributes "6" and "7" always use the single wheel anchor, whatever their lane. Every
        // other row needs a lane that parses as an index into keyLaneAnchors; any other row spawns
        // nothing.
        Transform spawnPos = null;

        // [레인 위치 결정]
        // 키노트(0~3)인지 비트레인(W0)인지 분류
        if (data.attribute == "6" || data.attribute == "7")
        {
            spawnPos = wheelLaneAnchor;
        }
        else
        {
            if (int.TryParse(data.lane, out laneIdx) && laneIdx >= 0 && laneIdx < keyLaneAnchors.Length)
                spawnPos = keyLaneAnchors[laneIdx];
        }

        if (spawnPos == null) return;

        GameObject obj = null;
        // Lanes "W_UP1" to "W_DW4" select one of the eight wheel pools, and every other lane uses
        // "Normal".
        string poolType = "Normal";
        
        if (data.lane == "W_UP1")
        {
            poolType = "WheelUp1";
        }
        if (data.lane == "W_UP2")
        {
            poolType = "WheelUp2";
        }
        if (data.lane == "W_UP3")
        {
            poolType = "WheelUp3";
        }
        if (data.lane == "W_UP4")
        {
            poolType = "WheelUp4";
        }
        if (data.lane == "W_DW1")
        {
            poolType = "WheelDown1";
        }
        if (data.lane == "W_DW2")
        {
            poolType = "WheelDown2";
        }
        if (data.lane == "W_DW3")
        {
            poolType = "WheelDown3";
        }
        if (data.lane == "W_DW4")
        {
            poolType = "WheelDown4";
        }

        obj = NotePoolManager.instance.GetNote(poolType);

        if (obj != null)
        {
            // Only the anchor's x position is kept, because Initialize calls UpdatePosition, which
            // sets y from the beat gap and z to 0.
            obj.transform.position = spawnPos.position;
            Note note = obj.GetComponent<Note>();
            string noteLane = data.lane;
            // Wheel rows are judged on the "WheelUp" or "WheelDown" lane whatever their pool key.
            // For example, attribute "6" on lane "W_UP2" uses pool "WheelUp2" and NoteManager lane
            // 4, while key notes keep lanes "0" to "3".
            if (data.attribute == "6")
            {
                noteLane = "WheelUp"; // 휠 업 판정 레인
            }

            if (data.attribute == "7")
            {
                noteLane = "WheelDown"; // 휠 다운 판정 레인
            }

            note.Initialize(data.beat, noteLane, data.attribute, data.duration, poolType);
        }
    }
}
