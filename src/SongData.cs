using UnityEngine;

[CreateAssetMenu(fileName = "New Song", menuName = "RhythmGame/Song Data")]
public class SongData : ScriptableObject
{
    [Header("Basic Info")]
    public string songTitle;
    public string artistName;
    public string chartistName;
    public int bpm;
    public int length; // 음악 길이(초)
    
    [Header("Assets")]
    public Sprite albumCover; // 앨범 이미지
    public string chartName;  // 채보 파일명
    
    [Header("Difficulty & Sub")]
    public int difficulty;    // 난이도 숫자
    public float wheelNotePercent; // 비트레인 비율
    public float normalNotePercent;   // 일반 비율
    public float longNotePercent;    // 롱 노트 비율
    public float fastNotePercent;    // 빠른 노트 비율
}
