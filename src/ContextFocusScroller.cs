using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class ContextFocusScroller : MonoBehaviour
{
    [Header("Components")]
    public ScrollRect scrollRect;       // 부모 스크롤 뷰
    public RectTransform contentPanel;
    public VerticalLayoutGroup layoutGroup;

    [Header("Settings")]
    public float centerScale = 1.0f;    // 가운데 배율
    public float sideScale = 0.8f;      // 옆 배율 (줄어든 정도)
    public float centerAlpha = 1.0f;    // 가운데 투명도
    public float sideAlpha = 0.5f;      // 옆 투명도
    public float snapSpeed = 10f;       // 스냅 속도 (높을수록 빠름)
    public float snapThreshold = 50f;   // 스냅 시작 속도 (이 속도 아래로 떨어지면 스냅 시작)

    private List<ScrollItemData> items = new List<ScrollItemData>();
    private int itemCount;
    private Coroutine snapCoroutine;

    // 다른 스크립트에서 데이터 추가 후 호출할 함수
    public void InitializeScroller()
    {
        items.Clear();

        int index = 0;
        foreach (Transform child in contentPanel)
        {
            CanvasGroup cg = child.GetComponent<CanvasGroup>();
            if (cg == null) cg = child.gameObject.AddComponent<CanvasGroup>();

            ScrollItemData data = new ScrollItemData();
            data.transform = child;
            data.canvasGroup = cg;
            data.index = index;
            items.Add(data);

            index++;
        }

        itemCount = items.Count;
    }

    void Update()
    {
        if (items.Count == 0) return;

        // 1. 사용자가 드래그 중인지 감지 (휠 or 드래그)
        bool isScrolling = Mathf.Abs(Mouse.current.scroll.ReadValue().y) > 0f || scrollRect.velocity.magnitude > 0f; // 휠 체크 + 드래그는 스크롤 속도로 체크 (느린 드래그 포함)

        // 스냅 중일 때
        if (snapCoroutine != null)
        {
            // 사용자가 다시 건드리면 스냅 취소 (휠 입력 또는 드래그)
            if (isScrolling)
            {
                StopCoroutine(snapCoroutine);
                snapCoroutine = null;
                scrollRect.velocity = Vector2.zero; // 멈춤
            }
        }

        // 2. 관성이 거의 멈췄고 + 스냅 중이 아니고 + 사용자가 스크롤 중이 아닐 때 스냅 시작
        if (snapCoroutine == null && !isScrolling)
        {
            if (scrollRect.velocity.magnitude < snapThreshold)
            {
                // 여기서는 위치 보정( Snap )만 수행
                snapCoroutine = StartCoroutine(SnapToNearest());
            }
        }

        // 아이템 크기/투명도 (중심 계산)
        UpdateSizes();
    }

    // 가장 가까운 아이템으로 부드럽게 이동하는 함수
    System.Collections.IEnumerator SnapToNearest()
    {
        if (itemCount == 0) yield break;

        // 아이템 간격 (0.0 ~ 1.0 정규화 값)
        float step = 1f / Mathf.Max(1, itemCount - 1);

        // 현재 위치
        float currentNormal = scrollRect.verticalNormalizedPosition;

        // 가장 가까운 목표 인덱스 찾기
        int targetIndex = Mathf.RoundToInt((1 - currentNormal) / step);
        targetIndex = Mathf.Clamp(targetIndex, 0, itemCount - 1);

        // 목표 위치
        float targetNormal = 1f - (targetIndex * step);

        // 부드럽게 이동 (0.3초 간)
        float elapsed = 0f;
        float duration = 0.3f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            t = 1f - Mathf.Pow(1f - t, 3f); // EaseOut

            scrollRect.verticalNormalizedPosition = Mathf.Lerp(currentNormal, targetNormal, t);
            yield return null;
        }

        scrollRect.verticalNormalizedPosition = targetNormal;
        scrollRect.velocity = Vector2.zero;
        snapCoroutine = null;
    }

    void UpdateSizes()
    {
        // 0.0 (맨 위) ~ 1.0 (맨 아래)
        // 이를 index(0 ~ N)로 변환
        // step = 1 / (count - 1)
        float step = 1f / Mathf.Max(1, itemCount - 1);
        float currentNormal = scrollRect.verticalNormalizedPosition;

        // 현재 중앙에 있는 아이템 인덱스 (실수)
        float currentPoint = (1f - currentNormal) / step;

        for (int i = 0; i < items.Count; i++)
        {
            ScrollItemData item = items[i];

            // 해당 아이템이 중앙으로부터 얼마나 떨어져 있는가 (0이면 정중앙)
            float dist = Mathf.Abs(currentPoint - i);

            // 0 ~ 1 사이 값으로 클램프 (꽤 멀어지면 dist가 더 큼)
            float t = Mathf.Clamp01(dist);

            // 거리에 비례해 크기 변경 (Lerp Scale)
            float s = Mathf.Lerp(centerScale, sideScale, t);
            item.transform.localScale = Vector3.one * s;

            // 거리에 비례해 투명도 조절
            item.canvasGroup.alpha = Mathf.Lerp(centerAlpha, sideAlpha, t);
        }
    }

    // 특정 인덱스로 강제 이동 (외부 호출용)
    public void SnapToItem(int index)
    {
        if (index < 0 || index >= itemCount) return;

        if (snapCoroutine != null) StopCoroutine(snapCoroutine);

        // 여기서는 해당 인덱스로 부드럽게 이동하는 로직
        snapCoroutine = StartCoroutine(SnapToIndex(index));
    }

    System.Collections.IEnumerator SnapToIndex(int index)
    {
        float step = 1f / Mathf.Max(1, itemCount - 1);
        float targetNormal = 1f - (index * step);
        float currentNormal = scrollRect.verticalNormalizedPosition;

        float elapsed = 0f;
        float duration = 0.3f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            t = 1f - Mathf.Pow(1f - t, 3f);

            scrollRect.verticalNormalizedPosition = Mathf.Lerp(currentNormal, targetNormal, t);
            yield return null;
        }

        scrollRect.verticalNormalizedPosition = targetNormal;
        scrollRect.velocity = Vector2.zero;
        snapCoroutine = null;
    }

    private class ScrollItemData
    {
        public Transform transform;
        public CanvasGroup canvasGroup;
        public int index;
    }
}
