/*
 * Turns judgment strings passed to ProcessJudge into score and combo, shows them in the
 * TextMeshPro labels, and enlarges the combo label on each judgment so Update can ease it back to
 * normal size. A static instance set in Awake gives other scripts access, and Start zeroes score
 * and combo before the first judgment.
 */
using TMPro;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    [Header("UI")]
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI comboText;
    public TextMeshProUGUI judgeText;

    public int scorePerNote = 100;  //노트당 기본 점수

    private int currentScore;
    private int currentCombo;
    private int maxCombo;
    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        currentScore = 0;
        currentCombo = 0;
        UpdateUI();
        judgeText.text = "";
    }

    public void ProcessJudge(string judge)
    {
        if (judge == "MISS")
        {
            currentCombo = 0;
            judgeText.text = "<color=red>MISS</color>";
        }
        else if (judge == "DRIVE")
        {
            // 드라이브 보너스 로직
            currentCombo++;   // 콤보 증가
            int comboBonus = (int)(currentCombo * 0.1f); // 콤보 50일 때 5점 추가
            // DRIVE doubles the combo bonus: at combo 50, (int)(50*0.1f)=5, so the note scores
            // 100+10=110 points.
            currentScore += scorePerNote + (comboBonus * 2);   // 점수 + (보너스 포함)
            judgeText.text = "<color=#FFEF60><i>DRIIIIVEEEE!</i></color>"; // 드라이브된 동안 "DRIIIIVEEEE!" 메시지 고정
        }
        else
        {
            currentCombo++;
            maxCombo = Mathf.Max(maxCombo, currentCombo);
            // The bonus is truncated, so combos 1 to 9 add nothing and combo 25 adds 2.
            int comboBonus = (int)(currentCombo * 0.1f);

            if (judge == "PERFECT")
            {
                currentScore += scorePerNote + comboBonus; // 100 + 보너스
                judgeText.text = "<color=#00FFFF>PERFECT</color>";
            }
            else if (judge == "GOOD")
            {
                currentScore += (int)(scorePerNote * 0.8f) + comboBonus; // 80 + 보너스
                judgeText.text = "<color=yellow>GOOD</color>";
            }
            else
            {
                // Any string other than MISS, DRIVE, PERFECT or GOOD lands here and scores
                // (int)(100*0.5f)=50 plus the bonus.
                currentScore += (int)(scorePerNote * 0.5f) + comboBonus;
                judgeText.text = "<color=grey>BAD</color>";
            }
        }
        if (comboText != null)
        {
            // Set on every judgment, MISS included; Update then shrinks it back toward 1.
            comboText.transform.localScale = Vector3.one * 1.5f; // 커짐
        }
        UpdateUI();
    }


    void UpdateUI()
    {
        // D7 pads with zeros to seven digits, so 1234 shows as 0001234.
        if (scoreText) scoreText.text = currentScore.ToString("D7");
        if (comboText) comboText.text = currentCombo.ToString() + " COMBO";
    }
    void Update()
    {
        // 애니메이션: 크기를 원래대로 부드럽게 복귀 (튕기는 효과)
        if (comboText != null && comboText.transform.localScale.x > 1.0f)
        {
            comboText.transform.localScale = Vector3.Lerp(comboText.transform.localScale, Vector3.one, Time.deltaTime * 10f);
        }
    }
}
