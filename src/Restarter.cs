using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class Restarter : MonoBehaviour
{
    //테스트용 재시작 버튼
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if(Keyboard.current.backquoteKey.wasPressedThisFrame)
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }
}
