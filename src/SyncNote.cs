/*
 * Places a falling note from the shared beat clock every frame, which keeps it in step with the
 * audio.
 */
using UnityEngine;

public class SyncNote : MonoBehaviour
{
    public float targetBeat;
    public float noteSpeed = 5f;
    private float hitLineY = -3f; 

    public void Initialize(float _targetBeat, float _speed, float _hitLineY)
    {
        targetBeat = _targetBeat;
        noteSpeed = _speed;
        hitLineY = _hitLineY;
    }

    void Update()
    {
        float currentBeat = SyncManager.instance.currentBeat;
        
        float remainingBeats = targetBeat - currentBeat;
        // A note reaches the hit line exactly at targetBeat; with noteSpeed 3 it sits 6 units
        // above two beats early, and it removes itself 5 units below.
        float yPos = hitLineY + remainingBeats * noteSpeed;
        
        transform.position = new Vector3(transform.position.x, yPos, 0);

        if (yPos < hitLineY - 5f)
        {
            Destroy(gameObject);
        }
    }
}
