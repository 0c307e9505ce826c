using UnityEngine;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{
    [Header("Wheel Settings")]
    public float scrollThreshold = 15f;    // 이 정도 힘이 모여야 턴으로 인정 (민감도)
    public float scrollDecayRate = 10f;    // 힘이 서서히 빠지는 속도
    public float wheelCoolTime = 0.08f;     // 판정 생성 후 일정시간 동안 힘 안 모임
    public float wheelDetecteTime = 0.08f;  // 힘 모임 후 일정시간 동안 태엽 대기, 이후 판정

    float scrollEnergy = 0f;
    float lastWheelTime = 0f;

    void Update()
    {
        HandleKeyboard();
        HandleMouseWheel();
    }

    void HandleKeyboard()
    {
        // Exhaust (D) - 0
        if (Keyboard.current.dKey.wasPressedThisFrame) NoteManager.instance.CheckHit("0");
        if (Keyboard.current.dKey.wasReleasedThisFrame) NoteManager.instance.CheckRelease("0");

        // Exhaust (F) - 1
        if (Keyboard.current.fKey.wasPressedThisFrame) NoteManager.instance.CheckHit("1");
        if (Keyboard.current.fKey.wasReleasedThisFrame) NoteManager.instance.CheckRelease("1");

        // Brake (J/G) - 2
        if (Keyboard.current.jKey.wasPressedThisFrame || Keyboard.current.gKey.wasPressedThisFrame) NoteManager.instance.CheckHit("2");
        if (Keyboard.current.jKey.wasReleasedThisFrame || Keyboard.current.gKey.wasReleasedThisFrame) NoteManager.instance.CheckRelease("2");

        // Brake (K) - 3
        if (Keyboard.current.kKey.wasPressedThisFrame) NoteManager.instance.CheckHit("3");
        if (Keyboard.current.kKey.wasReleasedThisFrame) NoteManager.instance.CheckRelease("3");
    }

    void HandleMouseWheel()
    {
        float scrollDelta = Mouse.current.scroll.ReadValue().y;
        scrollDelta *= 10f; // 더 섬세한 조절을 위해 배율 상승

        scrollEnergy += scrollDelta; // 스크롤 에너지 계산

        scrollEnergy = Mathf.Lerp(scrollEnergy, 0, Time.deltaTime * scrollDecayRate); // 에너지 자연 감소

        // 만약 "Wait" 상태(wheelCoolTime)라면 판정 무시
        if (Time.time - lastWheelTime < wheelCoolTime) return;

        // 에너지가 한쪽으로 계속 모이는 문제 해결 (센서티비티 및 속도 상향)
        if (scrollEnergy > scrollThreshold)
        {
            NoteManager.instance.iswheelingUp = true;
            OnWheelAction();
        }
        else if (scrollEnergy < -scrollThreshold)
        {
            NoteManager.instance.iswheelingDown = true;
            OnWheelAction();
        }
        if (NoteManager.instance.iswheelingUp == true || NoteManager.instance.iswheelingDown == true)
        {
            if (Time.time - lastWheelTime > wheelDetecteTime) // 인식 시간이 지나면 휠 상태 해제
            {
                NoteManager.instance.iswheelingUp = false;
                NoteManager.instance.iswheelingDown = false;
            }
        }
    }

    void OnWheelAction()
    {
        lastWheelTime = Time.time;
        scrollEnergy = 0;

        UnityEngine.Debug.Log("Wheel Hit!");
    }
}
