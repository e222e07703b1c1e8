using UnityEngine;
using System.Collections;

public class CameraTransition : MonoBehaviour
{
    public Transform pivot;           // Reference to the pivot point for the camera
    public float riseHeight = 5f;     // Height above pivot to move camera
    public float duration = 2f;       // Duration of the camera rise

    private Vector3 initialPosition;  // Initial position of the camera
    private Vector3 targetPosition;   // Target position for the camera
    private bool isTransitioning = false;
    public UIManager uiManager;

    void Start()
    {
        if (pivot == null)  // Ensure pivot is assigned
        return;

        // Get initial position from pivot
        initialPosition = pivot.position;
        // Both positions are captured once here, so later moves of the pivot don't shift the path
        // JustRiseCamera follows.
        targetPosition = initialPosition + Vector3.up * riseHeight;  // Set target above pivot
    }

    // Start the camera rise transition
    public void StartCameraRise()
    {
        if (!isTransitioning)
        {
            StartCoroutine(StartCameraRiseWithDelay());  // Delay before the camera starts rising
        }
    }

    /// <summary>
    /// The 2-second wait is fixed and independent of duration.
    /// </summary>
    IEnumerator StartCameraRiseWithDelay()
    {
        // Wait for 2 seconds before starting the camera rise
        yield return new WaitForSeconds(2f);

        // Start the rise after the delay
        yield return StartCoroutine(RiseCamera());
    }

    IEnumerator RiseCamera()
    {
        isTransitioning = true;

        // Rise up instantly by 100 units
        pivot.position += Vector3.up * 100;
        Debug.Log("Teleported Camera Up by 100 Units");

        isTransitioning = false;

        NextScene();
        yield break;
    }

    /// <summary>
    /// With duration zero or less the loop never runs and the pivot snaps straight to the target.
    /// </summary>
    public IEnumerator JustRiseCamera()
    {
        isTransitioning = true;

        // Step the camera from the initial to the target position, one step a frame
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            // For example, with duration 2 and riseHeight 5, t = 0.5 gives 0.25 of the way, 1.25
            // units up.
            pivot.position = Vector3.Lerp(initialPosition, targetPosition, t / duration);
            yield return null;
        }

        pivot.position = targetPosition;  // Ensure it ends at the target position

        isTransitioning = false;
    }

    public void NextScene()
    {
        uiManager.ShowGameOverCanvas();
    }
}
