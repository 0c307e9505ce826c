using UnityEngine;
using System.IO;
public class GlobalData : MonoBehaviour
{
    public static GlobalData instance;

    [Header("Selected Data")]
    public string selectedSongName = "Le"; //기본값

    [Header("Settings Data")]
    public float masterVolume = 1.0f;
    public float syncOffset = 0f;
    public float noteSpeed = 5f;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            LoadSettings();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    // 파일로 저장하는 함수
    public void SaveSettings()
    {
        // 1. 번역: 현재 클래스를 JSON 포맷 문자열로 변환 (true는 보기 좋게 줄바꿈)
        string json = JsonUtility.ToJson(this, true);

        // 2. 폴더 확인: 없으면 만들기
        if (!Directory.Exists(FolderPath))
        {
            Directory.CreateDirectory(FolderPath);
        }

        // 3. 파일 쓰기: WriteAllText를 쓰면 쓰기 + 파일 닫기가 알아서 처리됨!
        File.WriteAllText(SavePath, json);

        Debug.Log("설정 저장 완료: " + SavePath);
    }

    // 파일에서 불러오는 함수
    private void LoadSettings()
    {
        // 파일이 존재하면 덮어씌우기
        if (File.Exists(SavePath))
        {
            string json = File.ReadAllText(SavePath);
            JsonUtility.FromJsonOverwrite(json, this);
            Debug.Log("설정 불러오기 완료");
        }
        else
        {
            Debug.Log("저장된 설정 파일이 없습니다. 기본값을 사용합니다.");
        }
    }
    private string SavePath
    {
        get
        {
            // 1. 프로젝트 폴더 기준 상위 폴더 경로
            string path = Application.dataPath + "/../Saves";

            // 보기 좋게 정리 (예: D:/Drive/Saves/GlobalData.json)
            path = Path.GetFullPath(Path.Combine(path, "GlobalData.json"));
            return path;
        }
    }

    private string FolderPath
    {
        get
        {
            string path = Application.dataPath + "/../Saves";
            return Path.GetFullPath(path);
        }
    }
}
