/*
 * Keeps inactive note objects in one queue per pool key and hands them out again for reuse. A new
 * instance is created from the matching prefab only when that queue is empty. NoteSpawner picks
 * the key and passes it to Note.Initialize, and the note later returns itself under the same key,
 * which puts the object back in the queue it came from. A reused object is only reactivated, so
 * its Awake does not run again, and Note.Initialize has to reset every per-note field.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

// 노트 종류별 오브젝트 풀(Queue)과 관련 로직을 관리합니다.
public class NotePoolManager : MonoBehaviour
{
    // 오브젝트 매니저 인스턴스
    public static NotePoolManager instance;

    [Header("Prefabs")]
    public GameObject normalNotePrefab;
    public GameObject wheelUpNotePrefab1;
    public GameObject wheelUpNotePrefab2;
    public GameObject wheelUpNotePrefab3;
    public GameObject wheelUpNotePrefab4;
    public GameObject wheelDownNotePrefab1;
    public GameObject wheelDownNotePrefab2;
    public GameObject wheelDownNotePrefab3;
    public GameObject wheelDownNotePrefab4;

    /// <summary>
    /// The queues are first in, first out, so the object of each kind that has been idle longest is
    /// reused first.
    /// </summary>
    private Queue<GameObject> normalNotePool = new Queue<GameObject>();

    private Queue<GameObject> wheelUpPool1 = new Queue<GameObject>();
    private Queue<GameObject> wheelUpPool2 = new Queue<GameObject>();
     private Queue<GameObject> wheelUpPool3 = new Queue<GameObject>();
    private Queue<GameObject> wheelUpPool4 = new Queue<GameObject>();

    private Queue<GameObject> wheelDownPool1 = new Queue<GameObject>();
    private Queue<GameObject> wheelDownPool2 = new Queue<GameObject>();
    private Queue<GameObject> wheelDownPool3 = new Queue<GameObject>();
    private Queue<GameObject> wheelDownPool4 = new Queue<GameObject>();


    void Awake()
    {
        instance = this;
    }

    // 풀에서 노트를 가져오거나 새로 생성하는 함수
    public GameObject GetNote(string noteType)
    {
        // Only the nine listed keys select a pool and a prefab; with any other key, both stay
        // null.
        Queue<GameObject> targetPool = null;
        GameObject targetPrefab = null;

        // [핵심] 인자 "Normal", "WheelUp1~4", "WheelDown1~4"에 따라 각기 다른 풀 선택
        switch (noteType)
        {
            case "Normal":     targetPool = normalNotePool; targetPrefab = normalNotePrefab; break;
            case "WheelUp1":targetPool = wheelUpPool1;   targetPrefab = wheelUpNotePrefab1;   break;
            case "WheelUp2":targetPool = wheelUpPool2;   targetPrefab = wheelUpNotePrefab2;   break;
            case "WheelUp3":targetPool = wheelUpPool3;   targetPrefab = wheelUpNotePrefab3;   break;
            case "WheelUp4":targetPool = wheelUpPool4;   targetPrefab = wheelUpNotePrefab4;   break;

            case "WheelDown1": targetPool = wheelDownPool1;targetPrefab = wheelDownNotePrefab1; break;
            case "WheelDown2": targetPool = wheelDownPool2;targetPrefab = wheelDownNotePrefab2; break;
            case "WheelDown3": targetPool = wheelDownPool3;targetPrefab = wheelDownNotePrefab3; break;
            case "WheelDown4": targetPool = wheelDownPool4;targetPrefab = wheelDownNotePrefab4; break;

    }

    // 해당 풀에 노트가 남아있다면? → 껐다 켜서 재사용 (성능 최적화 Good)
    if (targetPool != null && targetPool.Count > 0)
        {
            Debug.Log("노트풀");
            GameObject note = targetPool.Dequeue();
            // The object comes back with the position, scale and sprite size it had when it was
            // returned. The caller sets the position, and Initialize sets the rest.
            note.SetActive(true); // 다시 집어넣엇던 시점으로 복귀 후 출력
            return note;
        }

        // 풀이 비어있다면? → 새로 생성 (초기에만 발생)
        return Instantiate(targetPrefab);
    }

    // 노트를 풀로 반납하는 함수
    public void ReturnNote(GameObject noteObj, string noteType)
    {
        // Deactivating the object stops its Update, so a returned note no longer moves or checks
        // for misses. Under a key outside the nine listed, the object stays inactive and goes into
        // no queue.
        noteObj.SetActive(false); // 화면에서 숨김

        switch (noteType)
        {
            case "Normal": normalNotePool.Enqueue(noteObj); break;

            case "WheelUp1": wheelUpPool1.Enqueue(noteObj); break;
            case "WheelUp2": wheelUpPool2.Enqueue(noteObj); break;
            case "WheelUp3": wheelUpPool3.Enqueue(noteObj); break;
            case "WheelUp4": wheelUpPool4.Enqueue(noteObj); break;

            case "WheelDown1": wheelDownPool1.Enqueue(noteObj); break;
            case "WheelDown2": wheelDownPool2.Enqueue(noteObj); break;
            case "WheelDown3": wheelDownPool3.Enqueue(noteObj); break;
            case "WheelDown4": wheelDownPool4.Enqueue(noteObj); break;
        
    }
    }
}
