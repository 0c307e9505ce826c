using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class EffectManager : MonoBehaviour
{
    public static EffectManager instance;

    [Header("Target Camera")]
    public Transform cameraTransform; //A di 루트 하위의 Main Camera(Ref 용도)
    public Camera targetCamera; // 줌 기능 사용을 위해 카메라 컴포넌트 참조

    [Header("Effects")]
    public ParticleSystem[] backgroundParticle; //속도가 빨라질 파티클 목록
    public Volume globalVolume; // Bloom 제어를 위해 Volume 연결

    [Header("Audio Analysis Settings")]
    [Tooltip("분석할 주파수 샘플 수 (2의 거듭제곱, 보통 512나 1024)")]
    private int sampleSize = 512;
    private float[] spectrumData; //음악 주파수 데이터 배열

    [Header("Beat Detection Settings")]
    [Range(0, 10)]
    public float sensitivity = 2f; //비트 감지 민감도

    [Header("1. Camera Zoom Settings")]
    public float zoomIntensity = 0.5f; //화면 돌진 세기
    public float zoomSmoothness = 5f; //줌 복귀 속도
    private float defaultSize; // 카메라 기본 Size 저장용
    private float targetSize; // 지향할 Size

    [Header("2. Particle Settings")]
    public float minParticleSpeed = 1f; //기본 속도
    public float maxParticleSpeed = 5f; //비트가 터질 때 최대 속도
    public float particleReactSpeed = 10f; //파티클 변화 속도

    [Header("3. Bloom Settings")]
    public float minBloom = 2f;
    public float maxBloom = 4f;
    public float bloomReactSpeed = 15f;

    // 내부 변수
    Vector3 originalPos;
    Coroutine currentShakeCoroutine;
    private Bloom bloomEffect;

    void Awake()
    {
        instance = this;
        spectrumData = new float[sampleSize];
    }

    void Start() 
    {
        if (cameraTransform == null) cameraTransform = Camera.main.transform; //연결 없음 메인 카메라 선택
        if (targetCamera == null) targetCamera = cameraTransform.GetComponent<Camera>();

        originalPos = cameraTransform.position; //원래 카메라 시점 지정(value는 돌진한 카메라에 가려짐)

        // 카메라 기본 크기 저장 (직교 투영 or 원근 투영 대응)
        if (targetCamera.orthographic) defaultSize = targetCamera.orthographicSize;
        else defaultSize = targetCamera.fieldOfView;

        targetSize = defaultSize;

        // Volume Profile에서 Bloom 가져오기
        if (globalVolume != null && globalVolume.profile != null)
        {
            if (!globalVolume.profile.TryGet(out bloomEffect))
            {
                Debug.LogWarning("Global Volume 프로파일에 'Bloom' 효과가 없습니다! Add Override로 추가해주세요.");
            }
        }
    }

    void Update()
    {
        // 1. 예외 처리
        if (Conductor.instance == null || Conductor.instance.musicSource == null) return;

        // 2. 음악 데이터 분석 (베이스 위주)
        Conductor.instance.musicSource.GetSpectrumData(spectrumData, 0, FFTWindow.BlackmanHarris);
        float beatVal = 0;
        for (int i = 0; i < 7; i++) beatVal += spectrumData[i]; // 저음역대 합산

        // 미리 강도 계산
        float intensity = beatVal * sensitivity;

        // --- [기능 1] 카메라 줌 (항상 적용) ---
        HandleCameraZoom(intensity);

        // --- [기능 2] 파티클 속도 (설정된 개수만큼만 적용) ---
        HandleParticleSpeed(intensity);

        // --- [기능 3] 화면 번쩍임 (Bloom) ---
        HandleBloom(intensity);
    }

    void HandleCameraZoom(float energy)
    {
        // 강도를 0.0 ~ 기본크기 범위로 제한
        // (energy * intensity) 값이 너무 크면 줌이 과해지므로 Clamp 필수
        float zoomMagnitude = Mathf.Clamp(energy * zoomIntensity, 0, defaultSize * 0.5f);

        // 확대된 크기 (기본 크기에서 차감 = 줌인 효과)
        float targetAdjustedSize = defaultSize - zoomMagnitude;

        if (targetCamera.orthographic)
        {
            // Size가 작을수록 줌인 됨
            targetCamera.orthographicSize = Mathf.Lerp(targetCamera.orthographicSize, targetAdjustedSize, Time.deltaTime * zoomSmoothness);
        }
        else
        {
            // 원근 카메라도 같은 값(FOV 감소)으로 적용
            targetCamera.fieldOfView = Mathf.Lerp(targetCamera.fieldOfView, targetAdjustedSize, Time.deltaTime * zoomSmoothness);
        }
    }

    void HandleParticleSpeed(float energy)
    {
        if (backgroundParticle == null) return;

        for (int i = 0; i < backgroundParticle.Length; i++)
        {
            var main = backgroundParticle[i].main;
            float targetSpeed = Mathf.Lerp(minParticleSpeed, maxParticleSpeed, energy);
            main.simulationSpeed = Mathf.Lerp(main.simulationSpeed, targetSpeed, Time.deltaTime * particleReactSpeed);
        }
    }

    void HandleBloom(float energy)
    {
        if (bloomEffect == null) return;

        // 강도에 따라 Bloom 세기 조절
        float targetIntensity = Mathf.Lerp(minBloom, maxBloom, Mathf.Clamp01(energy));
        bloomEffect.intensity.value = Mathf.Lerp(bloomEffect.intensity.value, targetIntensity, Time.deltaTime * bloomReactSpeed);
    }

    public void TriggerShake(float duration, float strength)
    {
        // 기존 흔들림이 있다면 멈춤
        if (currentShakeCoroutine != null)
        {
            StopCoroutine(currentShakeCoroutine);
            cameraTransform.position = originalPos;
        }
        currentShakeCoroutine = StartCoroutine(ShakeProcess(duration, strength));
    }

    //코루틴으로 카메라 흔드는 함수
    System.Collections.IEnumerator ShakeProcess(float duration, float strength)
    {
        float elapsed = 0;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            Vector3 randomPos = Random.insideUnitCircle * strength;
            cameraTransform.position = originalPos + new Vector3(randomPos.x, randomPos.y, 0); //Z축 고정
            yield return new WaitForSeconds(0.01f);
        }
        cameraTransform.position = originalPos;
        currentShakeCoroutine = null;
    }
}
