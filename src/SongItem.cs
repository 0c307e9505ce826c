using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SongItem : MonoBehaviour
{
    [Header("UI Components")]
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI artistText;
    public TextMeshProUGUI chartistText;
    public TextMeshProUGUI difficultText;
    public Image coverImage;

    private SongData myData; // 이 아이템이 담고 있는 곡 정보

    // 데이터를 받아서 UI를 설정하는 함수
    public void Setup(SongData data)
    {
        myData = data;
        titleText.text = data.songTitle;
        artistText.text = "Artist : " + data.artistName;
        chartistText.text = "Chartist : " + data.chartistName;
        difficultText.text = data.difficulty.ToString();
    }

    // [중요] 버튼의 OnClick에 연결할 함수
    public void OnClickItem()
    {
        // 매니저에게 "이 곡 정보로 바꿔줘!" 라고 전달
        TitleUIManager.instance.SelectSong(
        myData.chartName, 
        myData.songTitle, 
        myData.albumCover, 
        myData.bpm,
        myData.artistName,
        myData.chartistName,
        myData.difficulty,
        myData.normalNotePercent,
        myData.wheelNotePercent,
        myData.longNotePercent,
        myData.fastNotePercent,
        myData.length);
    }
}
