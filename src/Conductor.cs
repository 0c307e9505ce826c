using UnityEngine;
using System.Diagnostics;

public class Conductor : MonoBehaviour
{
    public static Conductor instance;

    [Header("Audio Settings")]
    public AudioSource musicSource;
    public float bpm = 120f;         // 곡의 BPM
    public float mainNoteSpeed = 4f;
    public float musicOffset;        // 곡 파일 자체의 시작 오프셋 (기본 0)
    public float playerSyncOffset;      // 사용자 보정값 (+0.1 초)

    [Header("Timing Settings")]
    public float startDelayBeats = 4f; // 게임 시작 후 음악까지 몇 박자(소절) 뒤에 나올지

    [Header("Read Only (Debug)")]
    public float songPosition;       // 현재 곡이 재생된 시간 (초 단위)
    public float songPositionInBeats;// 현재 곡의 박자 위치 (예: 4.0 = 1마디 끝난 시점)
    public float dspSongTime;        // 곡이 시작될 정확한 타임스탬프
    public float secPerBeat;         // 박자 하나당 걸리는 시간 (60 / bpm)

    bool isMusicStarted = false;
    private bool isGameStarted = false;

    [HideInInspector] public double pauseDelta = 0;

    void Awake()
    {
        instance = this;
        // 박자당 시간 계산 (60초 / BPM)
        secPerBeat = 60f / bpm;
    }

    public void SetBPM(float _bpm)
    {
        bpm = _bpm;
        secPerBeat = 60f / _bpm;
    }

    public void StartGame() //게임 시작 신호
    {
        // 딜레이 계산 (보통 4박자 뒤에 시작)
        double delayTime = startDelayBeats * secPerBeat;
        dspSongTime = (float)(AudioSettings.dspTime + delayTime);

        // 음악 예약
        musicSource.PlayScheduled(dspSongTime);

        // 설정값 가져오기
        if (GlobalData.instance != null)
        {
            playerSyncOffset = GlobalData.instance.syncOffset;
            mainNoteSpeed = GlobalData.instance.noteSpeed;
            musicSource.volume = GlobalData.instance.masterVolume;
        }

        UnityEngine.Debug.Log($"게임 시작! {startDelayBeats}박자 뒤에 음악이 나옵니다.");

        isGameStarted = true; //게임 시작 신호
    }

    void Update()
    {
        if (!isGameStarted || !musicSource.isPlaying) return;

        // 1. 현재 시간 - 시작 예정 시간(dspSongTime) - [일시정지 누적 시간]
        // AudioSettings.dspTime은 게임 시작부터 계속 흐르는 타임이라, 
        // 우리가 멈춘 동안의 시간도 파악해서 다시 빼줘야 함!
        float currentTime = (float)(AudioSettings.dspTime - dspSongTime - pauseDelta);

        // 2. 노트 보정값 계산
        songPosition = currentTime - musicOffset - playerSyncOffset;
        songPositionInBeats = (songPosition / secPerBeat) + 1f;

        // 3. 🔥 "Beat 1" 로그 출력
        if (!isMusicStarted)
        {
            // 곡의 절대 시간이 0을 넘어갈 때 (음악 파일의 시작점)
            if (currentTime >= 0)
            {
                isMusicStarted = true;
                UnityEngine.Debug.Log("🎵 Music Start! (Beat 1)");
            }
        }
    }
}
