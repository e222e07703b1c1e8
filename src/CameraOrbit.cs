/*
 * Orbits the camera around a pivot transform, rebuilding its rotation and position each LateUpdate
 * from two angles and a distance. Right-drag and A/D change the angles, W/S raise or lower the
 * pivot itself, and the scroll wheel changes the distance. Start seeds the angles from the
 * camera's current rotation, creates a pivot at the origin if none is set, and subscribes to a
 * controller's movement-complete event that re-enables the component; OnDestroy removes that
 * subscription.
 */
using UnityEngine;

public class CameraOrbit : MonoBehaviour
{
    [Header("Orbit Settings")]
    public Transform pivot;
    public float distance = 500;
    public float xSpeed = 5000.0f;
    public float ySpeed = 5000.0f;
    /// <summary>
    /// x is the yaw and y the pitch in degrees, passed to Quaternion.Euler as (y, x, 0).
    /// </summary>
    private float x = 0.0f;
    private float y = 0.0f;

    [Header("Vertical Movement Settings")]
    public float moveSpeed = 10.0f;
    public float rotationSpeed = 100.0f;

    [Header("Angle Limits")]
    public float yMinLimit = -20f;
    public float yMaxLimit = 80f;

    [Header("Zoom Settings")]
    public float distanceMin = 10f;
    public float distanceMax = 1000f;
    public float zoomSpeed = 10f;

    [Header("Character Control")]
    public CustomCharacterController characterController; 

    void Start()
    {
        Vector3 angles = transform.eulerAngles;
        // Euler y is the camera's yaw and Euler x its pitch, hence the crossed assignment.
        x = angles.y;
        y = angles.x;

        // If pivot is not assigned, create a default pivot
        if (pivot == null)
        {
            GameObject pivotObject = new GameObject("Camera Pivot");
            pivotObject.transform.position = Vector3.zero;  // Default pivot at origin
            pivot = pivotObject.transform;
        }

        // Find CharacterController if not assigned
        if (characterController == null)
        {
            characterController = FindObjectOfType<CustomCharacterController>();
        }

        // Subscribe to movement complete event if characterController is available
        if (characterController != null)
        {
            // Pairs with the unsubscribe in OnDestroy, so the controller keeps no handler pointing
            // at a destroyed camera.
            characterController.OnMovementComplete += UnlockCamera;
        }

        UpdateCameraPosition();
    }

    void LateUpdate()
    {
        // LateUpdate runs after every Update, so the camera follows pivot moves made earlier in
        // the same frame.
        if (pivot)
        {
            HandleMouseRotation();
            HandleKeyboardRotation();
            HandleVerticalMovement();
            HandleZoom();
            UpdateCameraPosition();
        }
    }

    void HandleMouseRotation()
    {
        if (Input.GetMouseButton(1)) // Right mouse button for dragging
        {
            x += Input.GetAxis("Mouse X") * xSpeed * Time.deltaTime;
            y -= Input.GetAxis("Mouse Y") * ySpeed * Time.deltaTime;
            // Only pitch is clamped; yaw keeps growing, which Quaternion.Euler wraps.
            y = ClampAngle(y, yMinLimit, yMaxLimit);
        }
    }

    void HandleKeyboardRotation()
    {
        if (Input.GetKey(KeyCode.A)) x -= rotationSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.D)) x += rotationSpeed * Time.deltaTime;
    }

    void HandleVerticalMovement()
    {
        Vector3 move = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) move += Vector3.up;
        if (Input.GetKey(KeyCode.S)) move += Vector3.down;

        if (move != Vector3.zero)
        {
            // W and S together cancel to zero and skip the move; either alone gives a unit vector,
            // so the pivot moves moveSpeed units per second.
            pivot.position += move.normalized * moveSpeed * Time.deltaTime;
        }
    }

    void HandleZoom()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0.0f)
        {
            // Scrolling forward shortens the distance: a scroll of 0.1 with zoomSpeed 10 moves 1
            // unit closer, without deltaTime scaling.
            distance -= scroll * zoomSpeed;
            distance = Mathf.Clamp(distance, distanceMin, distanceMax);
        }
    }

    void UpdateCameraPosition()
    {
        Quaternion rotation = Quaternion.Euler(y, x, 0);
        Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);
        // Rotating (0, 0, -distance) puts the camera behind the pivot along its own forward axis,
        // so it faces the pivot.
        Vector3 position = rotation * negDistance + pivot.position;

        transform.rotation = rotation;
        transform.position = position;
    }

    public static float ClampAngle(float angle, float min, float max)
    {
        // For example 370 becomes 10 before the clamp to [min, max].
        angle = angle % 360;
        if (angle < -360) angle += 360;
        if (angle > 360) angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }

    // Call this function to enable or disable the orbit
    public void EnableOrbit(bool enable)
    {
        // A disabled component gets no LateUpdate, freezing the camera, but event handlers still
        // run, so UnlockCamera can turn it back on.
        this.enabled = enable;
    }

    // Unlock camera when movement is complete
    private void UnlockCamera()
    {
        EnableOrbit(true);  // Re-enable the camera orbit
    }

    private void OnDestroy()
    {
        // Clean up event subscription
        if (characterController != null)
        {
            characterController.OnMovementComplete -= UnlockCamera;
        }
    }
}
