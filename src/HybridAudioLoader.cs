using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class HybridAudioLoader : MonoBehaviour
{
    public AudioSource audioSource;
    public string song;
    public NoteSpawner spawner; // The manager that will handle the chart (notes)

    void Awake()
    {
        song = GlobalData.instance.selectedSongName; // 전역 데이터에서 곡 선택
        // 시작하자마자 로딩 시도
        StartCoroutine(LoadAudioAnywhere(song));
    }

    IEnumerator LoadAudioAnywhere(string songName)
    {
        // 1. [외부 경로 확인] 실행 파일(.exe) 옆 폴더 확인
        // Application.dataPath는 'Data' 폴더 안이므로 한 단계 위로 올라가야 exe 옆임
        string songPath = Application.dataPath + "/../Charts/" + songName;
        songPath = Path.GetFullPath(songPath);

        string url = "";
        var audioType = AudioType.UNKNOWN;
        bool music = false; //음악 유무

        if (File.Exists(songPath + ".mp3"))
        {
            url = "file://" + songPath + ".mp3";
            audioType = AudioType.MPEG;
            music = true;
            Debug.Log("[외부 로드] MP3 발견: " + url);
        }
        else if (File.Exists(songPath + ".wav"))
        {
            url = "file://" + songPath + ".wav";
            audioType = AudioType.WAV;
            music = true;
            Debug.Log("[외부 로드] WAV 발견: " + url);
        }

        // 2. 외부에 파일이 있으면 로드 시도
        if (music)
        {
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(url, audioType))
            {
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.Success)
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                    clip.name = songName; // 곡 이름 설정
                    PlayClip(clip);
                    yield break; // 성공했으니 함수 종료
                }
                else
                {
                    Debug.LogWarning("외부 파일 로드 실패 (Resources 시도함): " + www.error);
                }
            }
        }

        // 3. [내부 경로 확인] Assets/Resources 폴더 확인
        // 외부에 파일이 없거나, 로드 에러가 났을 때 실행됨
        Debug.Log("외부 경로에 없음. Resources 폴더에서 '" + songName + "' 검색 중...");

        ResourceRequest request = Resources.LoadAsync<AudioClip>(songName);
        yield return request;

        if (request.asset != null)
        {
            AudioClip clip = request.asset as AudioClip;
            Debug.Log("[내부 로드] Resources 로드 성공: " + songName);
            PlayClip(clip);
        }
        else
        {
            // 양쪽 다 없을 경우
            Debug.LogError("[실패] 외부 경로 및 Resources 폴더 어디에도 '" + songName + "'이(가) 없습니다.");
        }
    }

    void PlayClip(AudioClip clip)
    {
        if (audioSource != null && clip != null)
        {
            audioSource.clip = clip;

            // [핵심] 음악이 준비되었으니 이제 차트(노트)를 로드하러 스포너 출발!
            spawner.Init();
        }
    }
}
