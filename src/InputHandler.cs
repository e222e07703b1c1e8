using UnityEngine;

public class InputHandler : MonoBehaviour
{
    public event System.Action OnPlayerClick;
    public CustomCharacterController characterController;

    void Start()
    {
        // Find CharacterController if not assigned
        if (characterController == null)
        {
            characterController = FindObjectOfType<CustomCharacterController>();
        }
    }

    void Update()
    {
        if (!Input.GetMouseButtonDown(0) || characterController.isAutoMoving || characterController.isMovementLocked)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        // Only a click on a block moves the player; then every AI takes its turn
        if (Physics.Raycast(ray, out hit) && hit.collider.GetComponent<Block>() != null)
        {
            characterController.MoveToPosition(hit.point);
            OnPlayerClick?.Invoke();
        }
    }
}
