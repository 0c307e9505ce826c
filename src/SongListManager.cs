using UnityEngine;
using System.Collections.Generic;

public class SongListManager : MonoBehaviour
{
    [Header("References")]
    public Transform contentParent;       // Content 오브젝트 (Grid Layout 부착된)
    public GameObject songItemPrefab;     // 만들어둔 SongItem 프리팹
    public ContextFocusScroller scroller; // 스크롤러

    [Header("Data")]
    public List<SongData> allSongs;       // 유니티 에디터에서 곡 데이터들을 여기에 넣습니다.

    void Start()
    {
        GenerateList();
    }

    void GenerateList()
    {
        // 1. 기존에 있던 빈 슬롯들 삭제 (혹시 미리 배치해둔 게 있다면)
        foreach (Transform child in contentParent)
        {
            Destroy(child.gameObject);
        }

        // 2. 데이터 개수만큼 슬롯 생성
        foreach (SongData data in allSongs)
        {
            GameObject newItem = Instantiate(songItemPrefab, contentParent);
            SongItem itemScript = newItem.GetComponent<SongItem>();
            
            itemScript.Setup(data); // 데이터 넣기
        }

        // 3. 스크롤러 초기화 (생성한 후에 실행해야 정렬이 됨)
        if(scroller != null)
        {
            scroller.InitializeScroller();
        }
    }
}
