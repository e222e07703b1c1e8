/*
 * When a collider tagged Player first enters this object's trigger, the code sends that player
 * straight to the finish point and starts the camera rise; isTriggered makes this happen only
 * once.
 */
using UnityEngine;

public class FinalBlockDetector : MonoBehaviour
{
    public Transform finishPoint;
    public CameraTransition cameraTransition;
    private bool isTriggered = false;

    void Start()
    {
        // Find CameraTransition if not assigned
        if (cameraTransition == null)
        {
            cameraTransition = FindObjectOfType<CameraTransition>();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isTriggered || !other.CompareTag("Player"))
        {
            return;
        }

        isTriggered = true;
        other.GetComponent<CustomCharacterController>().MoveDirectlyToFinishLine(finishPoint.position);
        cameraTransition.StartCameraRise();
    }
}
