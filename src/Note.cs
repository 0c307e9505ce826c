using UnityEngine;

public class Note : MonoBehaviour
{
    public float targetBeat; // 노트가 판정선을 지나가야 하는 박자(Beat)
    public float duration;
    public float baseSpeed = 5f;
    [HideInInspector] public float noteSpeed;
    public string noteType; // "0", "1", "W" 등
    public string noteKey; // 풀 매니저가 판단할 키값 변수

    public string noteAttribute; // 속성("0":일반, "1":지속, "2":길게)

    bool hasCheckedOvertake;

    public SpriteRenderer spriteRenderer;

    float missThreshold = 0.5f; // 판정선 넘어간 후 0.5박자 지나면 미스

    float hitLineY = -3.46f;

    private bool isHit = false; // 중복 판정 방지

    bool isHolding; //홀딩됨?
    float startHoldBeat; // 홀딩 시작 박자

    void Awake()
    {
        noteSpeed = baseSpeed;
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>(); // 컴포넌트 찾기
        }
    }
    public void Initialize(float beat, string type, string attribute, float _duration ,string poolKey)
    {
        baseSpeed = Conductor.instance.mainNoteSpeed / (Conductor.instance.bpm) * 130;

        targetBeat = beat;
        noteType = type;
        noteKey = poolKey; //넘겨받은 풀 키를 저장
        noteAttribute = attribute;
        duration = _duration;



        isHit = false;
        hasCheckedOvertake = false;
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
        isHolding = false;
        startHoldBeat = 0f;

        noteSpeed = baseSpeed;
        if(attribute == "8")
        {
            noteSpeed *= 1.3f;
        }

        // 1. 롱 노트일 경우 (지속 시간 설정 및 스케일 조정)
        if (attribute == "5" && duration > 0 && noteType != "WheelUp" && noteType != "WheelDown")
        {
            float currentLength = this.noteSpeed * duration;
            transform.localScale = new Vector3(1.2f, 1.2f, 1f);
            spriteRenderer.size = new Vector2(1f, (currentLength / 1.2f) + 1f);
        }

        else if (noteType != "WheelUp" && noteType != "WheelDown") {
            spriteRenderer.size = new Vector2(1f, 1f); //원사이즈
            transform.localScale = new Vector3(1.2f, 1.2f, 1f);
        }

        // 2. 좌 우 비트레인노트일 경우 (지속 시간 설정 및 스케일 조정)
        else if (noteType == "WheelUp" || noteType == "WheelDown")
        {

            spriteRenderer.size = new Vector2((64f / 25f), (64f / 25f)); //원사이즈
            transform.localScale = new Vector3(0.6103747f, 0.6103747f, 1f);
        }

        NoteManager.instance.AddNote(this); // 매니저에게 등록
        UpdatePosition(); // 위치 초기화
    }

    void Update()
    {
        // 곡이 계속 재생중이고 게임오버가 아닐때 위치조정 + 미스체크
        if (Conductor.instance.musicSource.isPlaying)
        {
            UpdatePosition();
        }
        else {return;}

        float currentBeat = Conductor.instance.songPositionInBeats;


        // [핵심] 바로 뒤에 오는 노트에게 밀렸는지 체크
        if (!isHit && !hasCheckedOvertake)
        {
            float perfectThreshold = NoteManager.instance.perfectRange; // 가장 엄격한 판정
            if (currentBeat >= targetBeat - perfectThreshold) 
            {
                hasCheckedOvertake = true;
                NoteManager.instance.CheckMissByOvertake(this); // 매니저에게 도착 알림
            }
        }

        //미스 판정 로직 (그냥 놓친 노트용)
        if (!isHit && isHolding == false && currentBeat > targetBeat + missThreshold)
        {
            ForceMiss();
        }
        if (isHolding == true)
        {   // 끝 지점(targetBeat + duration)에 도달하면 스스로 판정(0~1 클램프)
            if ( currentBeat >= (targetBeat + duration) )
            {
                OnRelease(); 
            }
        }
        else
        {
            if (isHit && transform.position.y < -6f)
            {
                RemoveAndReturn();
            }
        }
       

    }

    void UpdatePosition()
    {

        float currentBeat = Conductor.instance.songPositionInBeats;

        if (isHolding)
        {
                    transform.position = new Vector3(transform.position.x, hitLineY, 0);

                    float heldDist = startHoldBeat - targetBeat;
                    spriteRenderer.size = new Vector2(1f, ((duration + targetBeat - currentBeat - heldDist) * noteSpeed) / 1.2f + 1f);
                    return;
        }
     
            // 노트가 내려오는 속도 계산 (기본 속도 * 배율)
            // 판정선에 도달하려면 currentBeat == targetBeat가 되어야 함
            // 그래서 Y 위치 = 판정선 + (목표 박자 - 현재 박자) * 빠르기

            float posY = hitLineY + ((targetBeat - currentBeat) * noteSpeed);
                transform.position = new Vector3(transform.position.x, posY, 0);

    }

    // NoteManager.CheckHit()이나 Update()에서 호출됨
    public void OnHit()
    {
        if (noteAttribute == "5")
        {
            isHit = true;
            isHolding = true;
            startHoldBeat = Conductor.instance.songPositionInBeats;
            Debug.Log("롱노트 홀드 시작!");
            return;
        }
        isHit = true;
        if (noteAttribute == "1") { EffectManager.instance.TriggerShake(0.03f, 0.1f); }
        if (noteAttribute == "2") { EffectManager.instance.TriggerShake(0.04f, 0.13f); }
        RemoveAndReturn();
    }

    public void ForceMiss()
    {


        if (isHit) return;

        isHit = true;
        GameManager.instance.ProcessJudge("MISS");

        // (선택사항) 미스난 노트는 이펙트를 다르게 관리할 수 있지만,
        // 일단 지나가게 해줍니다.
        if (spriteRenderer != null)
        {
            // 예: 미스난 노트는 반투명하게 유지
            spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0.5f);
        }

        NoteManager.instance.RemoveNote(this);
    }

    public void OnRelease()
    {
        if (!isHolding)
        {
            return; // 홀딩 중이 아니라면 함수를 즉시 종료하여 중복 실행을 막음
           
        }
        
        isHolding = false;
        float holdRate = Mathf.Clamp((Conductor.instance.songPositionInBeats - startHoldBeat) / duration, 0f, 1f);
        Debug.Log($"롱노트 종료! 진행률: {holdRate * 100f:F1}%" );
        if(holdRate >= 0.7f)
        {
            GameManager.instance.ProcessJudge("PERFECT");
        }
        else
        {
            GameManager.instance.ProcessJudge("MISS");
        }
        RemoveAndReturn(); 
    }
    void RemoveAndReturn()
    {
        NoteManager.instance.RemoveNote(this);
        NotePoolManager.instance.ReturnNote(this.gameObject, noteKey);
    }
}
