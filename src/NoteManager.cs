/*
 * Tracks the notes in play for each lane and turns player input into judgments. Note.Initialize
 * registers each note through AddNote, and notes leave through RemoveNote when they are hit,
 * missed or released. CheckHit only ever judges the note at the front of a lane, so each lane list
 * must stay in arrival order; it does as long as notes are spawned in beat order. Timing windows
 * are compared in seconds, after the beat gap is multiplied by Conductor.secPerBeat. A long note
 * struck within the bad window is kept in holdingNotes until CheckRelease, or its own end of hold,
 * releases it.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NoteManager : MonoBehaviour
{
    public static NoteManager instance;

    /// <summary>
    /// Indices 0 to 3 are the key lanes and 4 and 5 are the WheelUp and WheelDown lanes, as
    /// GetLaneIndex maps them. The lists are only created in Awake, so nothing may add notes before
    /// Awake has run.
    /// </summary>
    public List<Note>[] lanes = new List<Note>[6]; // 모든 라인의 노트들이 담길 리스트
    /// <summary>
    /// Holds at most one long note per lane. CheckHit sets it, and CheckRelease or RemoveNote
    /// clears it.
    /// </summary>
    public Note[] holdingNotes = new Note[6]; //각 라인별 홀드중인 롱노트

    //판정 시간 기준 (초 단위)

    
    public float perfectRange = 0.02f;
    /// <summary>
    /// These windows are in seconds and nested: a press counts as PERFECT up to perfectRange, GOOD
    /// up to 0.04, BAD up to 0.05, and a forced miss out to detecteRange. Any press further off is
    /// an empty swing.
    /// </summary>
    public float goodRange = 0.04f;
    public float badRange = 0.05f;
    public float detecteRange = 0.08f;
    /// <summary>
    /// Shows the signed timing of the last judged press, positive when the press was early.
    /// </summary>
    public Slider offsetSlider;
    public ParticleSystem justInput_0;
    public ParticleSystem justInput_1;
    public ParticleSystem justInput_2;
    public ParticleSystem justInput_3;
    public ParticleSystem hit_0;
    public ParticleSystem hit_1;
    public ParticleSystem hit_2;
    public ParticleSystem hit_3;

    public ParticleSystem long_0;
    public ParticleSystem long_1;
    public ParticleSystem long_2;
    public ParticleSystem long_3;

    public ParticleSystem wheelUp;
    public ParticleSystem wheelDown;

    [HideInInspector]
    public bool iswheelingUp;
    public bool iswheelingDown;


    private void Awake()
    {
        instance = this;

        for (int i = 0; i < lanes.Length; i++) lanes[i] = new List<Note>();
    }

    /// <summary>
    /// Polls once per frame while a wheel flag is set, so a wheel held before its note arrives is
    /// judged as soon as the note enters goodRange. WheelUp takes priority, and WheelDown is not
    /// checked in the same frame.
    /// </summary>
    private void Update()
    {
        if (iswheelingUp)
        {
            CheckHit("WheelUp");
            return;
        }
        if (iswheelingDown)
        {
            CheckHit("WheelDown");
        }
    }


    public void AddNote(Note note)
    {
        // A note whose type maps to -1 is never tracked, so it can never be hit or overtaken.
        int index = GetLaneIndex(note.noteType);
        if (index != -1)
        {
            lanes[index].Add(note);
            Debug.Log("Add");
        }
    }

    public void RemoveNote(Note note)
    {
        int index = GetLaneIndex(note.noteType);
        if (index != -1)
        {

            lanes[index].Remove(note);
			
			// 만약 지워지는 노트가 곧 릴리스 예정이던 롱노트라면 null 처리
            if (holdingNotes[index] == note)
            {
                // When a hold ends on its own, Note.OnRelease removes the note through this
                // method. Clearing the slot here stops a later CheckRelease from releasing a note
                // that has already gone back to the pool.
                holdingNotes[index] = null;
            }
        }
    }

    // 채보 데이터(문자열 "0", "1") -> 배열 인덱스(0, 1) 변환
    int GetLaneIndex(string type)
    {
        // Any other string gives -1, which every caller treats as no lane.
        switch (type)
        {
            case "0": return 0;
            case "1": return 1;
            case "2": return 2;
            case "3": return 3;
            case "WheelUp": return 4;
            case "WheelDown": return 5;

            default: return -1;
        }
    }

    public void CheckHit(string inputType)
    {

        int laneIndex = GetLaneIndex(inputType);


        // 해당 라인에 노트가 하나도 없으면 (헛스윙)
        if (laneIndex == -1 || lanes[laneIndex].Count == 0)
        {
            // For an unknown type none of these effects play and the method just returns. An empty
            // wheel lane also plays nothing.
            if (laneIndex == 0)
            {
                justInput_0.Play();
            }
            if (laneIndex == 1)
            {
                justInput_1.Play();
            }
            if (laneIndex == 2)
            {
                justInput_2.Play();
            }
            if (laneIndex == 3)
            {
                justInput_3.Play();
            }
            return;
        }

        // 가장 처음에 있는 노트(첫 번째 줄) 검사
        Note targetNote = lanes[laneIndex][0];


        // A long note that is being held stays at the front of its lane until it is released, so
        // it is the note judged here.
        float currentBeat = Conductor.instance.songPositionInBeats;


        // Example: a target beat of 10, a current beat of 9.95 and a secPerBeat of 0.5 give a
        // timeDiff of 0.025 s and a timeDiffSigned of +0.025, which is a slightly early GOOD.
        float timeDiff = (Mathf.Abs(targetNote.targetBeat - currentBeat)) * Conductor.instance.secPerBeat;

        float timeDiffSigned = (targetNote.targetBeat - currentBeat) * Conductor.instance.secPerBeat;

        // Wheel notes are judged only inside goodRange, as DRIVE. Clearing both flags stops Update
        // from checking again on the following frames.
        if (laneIndex == 4 || laneIndex == 5)
        {
            if (timeDiff <= goodRange)
            {
                GameManager.instance.ProcessJudge("DRIVE");
                iswheelingDown=false;
                iswheelingUp=false;
                if(laneIndex == 4)
                {
                    wheelUp.Play();
                }
                if (laneIndex == 5)
                {
                    wheelDown.Play();
                }
                targetNote.OnHit();
                EffectManager.instance.TriggerShake(0.05f, 0.2f); // 강하게 흔들림
                return;
            }
            return; // 휠 노트는 DRIVE 범위 밖이면 판정하지 않음 (휠 상태 유지 중 노트 접근 대기)
        }

            // Each window maps the signed difference linearly onto its own slider span. In the
            // GOOD example above, 0.025 / 0.04 × 0.815 gives a slider value of about 0.51.
            float sliderOutput = 0f;
            if (timeDiff <= perfectRange)
            {
                PlayHitEffect(laneIndex);
                GameManager.instance.ProcessJudge("PERFECT");
                targetNote.OnHit();
                sliderOutput = math.remap(-perfectRange, perfectRange, -0.4f, 0.4f, timeDiffSigned);
            }
            else if (timeDiff <= goodRange)
            {
                targetNote.OnHit();
                GameManager.instance.ProcessJudge("GOOD");
                PlayHitEffect(laneIndex);
                sliderOutput = math.remap(-goodRange, goodRange, -0.815f, 0.815f, timeDiffSigned);
            }
            else if (timeDiff <= badRange)
            {
                GameManager.instance.ProcessJudge("BAD");
                sliderOutput = math.remap(-badRange, badRange, -1f, 1f, timeDiffSigned);
                PlayHitEffect(laneIndex);
                targetNote.OnHit();

            }

            else if (timeDiff <= detecteRange)
            {
                PlayHitEffect(laneIndex);
                // Between badRange and detecteRange, the press uses up the note as a miss, and the
                // slider keeps its previous value.
                targetNote.ForceMiss(); //강제적 미스 판정
                sliderOutput = offsetSlider.value;
            }
            else
            {
                // Beyond detecteRange the note stays in its lane. sliderOutput is still 0, so the
                // slider goes back to the centre.
                if (laneIndex == 0)
                {
                    justInput_0.Play();
                }

                if (laneIndex == 1)
                {
                    justInput_1.Play();
                }
                if (laneIndex == 2)
                {
                    justInput_2.Play();
                }
                if (laneIndex == 3)
                {
                    justInput_3.Play();
                }

            }
            offsetSlider.value = sliderOutput;

            // Only a long note accepted by one of the three scoring windows is recorded as held.
            // OnHit has already started the hold and left the note in the lane.
            if (timeDiff <= badRange && targetNote.noteAttribute == "5")
            {
                // 롱노트 판정선 진입 성공 시 롱 이펙트 재생 시작
                PlayLongEffect(laneIndex);
                holdingNotes[laneIndex] = targetNote;
            }
    }
    /// <summary>
    /// Note calls this when it comes within perfectRange of its target beat. If a different note
    /// still sits at the front of that lane, the front note is forced to miss so the arriving note
    /// can be judged next. For example, a front note at beat 10 and an arriving note at 10.5 differ
    /// by 0.5, so the beat-10 note misses.
    /// </summary>
    public void CheckMissByOvertake(Note incomingNote)
    {
        int index = GetLaneIndex(incomingNote.noteType);
        if (index == -1) return;

        List<Note> laneList = lanes[index];

        // [예외 처리] 리스트가 비어있거나, 현재 리스트의 1등 노트가 지금 들어온 노트 자신이라면 무시
        if (laneList.Count == 0 || laneList[0] == incomingNote) return;

        Note frontNote = laneList[0];

        // 박자가 정확히 일치(예: 10.0과 10.0)하는 경우 강제 미스를 방지 (동시 발사 오인 방지)
        float beatDiff = Mathf.Abs(frontNote.targetBeat - incomingNote.targetBeat);

        if (beatDiff < 0.01f)
        {
            return; // 결승선이 정확히 겹치면 미스 처리하지 않음
        }

        // 완벽한 역전 발생! 앞선 노트를 강제 미스 처리 (푸른 불꽃 없음, 스따아!알림 없음)
        Debug.Log($"노트 중복 방지: {frontNote.targetBeat}박자 노트를 강제 미스 처리함.");
        frontNote.ForceMiss();
    }

    /// <summary>
    /// Only lanes 0 to 3 have particle systems; any other index plays nothing. StopLongEffect and
    /// PlayHitEffect work the same way.
    /// </summary>
    void PlayLongEffect(int laneIndex)
    {
        if (laneIndex == 0){
            long_0.Play();
        }
        if (laneIndex == 1){
            long_1.Play();
        }
        if (laneIndex == 2){
            long_2.Play();
        }
        if (laneIndex == 3){
            long_3.Play();
        }
    }

    void StopLongEffect(int laneIndex)
    {
        if (laneIndex == 0){
            long_0.Stop();
        }
        if (laneIndex == 1){
            long_1.Stop();
        }
        if (laneIndex == 2){
            long_2.Stop();
        }
        if (laneIndex == 3){
            long_3.Stop();
        }
    }

    void PlayHitEffect(int laneIndex)
    {
        if (laneIndex == 0){
            hit_0.Play();
        }
        if (laneIndex == 1){
            hit_1.Play();
        }
        if (laneIndex == 2){
            hit_2.Play();
        }
        if (laneIndex == 3){
            hit_3.Play();
        }
    }

    //키 -> 릴리스 시 호출 함수
    public void CheckRelease(string inputType)
    {
        // The long effect is stopped on every release, even when no note is held. OnRelease then
        // judges PERFECT if at least 70% of the duration was held, and MISS otherwise.
        int laneIndex = GetLaneIndex(inputType);
        if (laneIndex == -1) return;
        StopLongEffect(laneIndex);
        if (holdingNotes[laneIndex] != null)
        {
            holdingNotes[laneIndex].OnRelease();
            holdingNotes[laneIndex] = null;
        }
    }

    

}
