using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomCharacterController : MonoBehaviour
{
    /// <summary>
    /// MoveToPositionCoroutine uses this without a null check, so an Animator must exist on this
    /// object or a child.
    /// </summary>
    private Animator anim;
    public float moveSpeed = 5f;
    public FuelManager fuelManager;
    public List<Block> deathBlocks = new List<Block>();
    private Block currentBlock;
    private Coroutine movementCoroutine;
    private Collider characterCollider;
    public bool isAutoMoving;
    public InputHandler inputHandler;
    public bool isMovementLocked;
    public FinalBlockDetector finalBlockDetector;
    /// <summary>
    /// Raised only at the end of a move started with isFinalMovement set.
    /// </summary>
    public event System.Action OnMovementComplete;

    public ScoreManager scoreManager;

    [Header("Line Renderer Settings")]
    public Material lineMaterial;
    public Color lineColor = Color.red;
    public float lineWidth = 0.05f;
    public float lineLength = 100000f;
    // Line Renderer 1
    private LineRenderer persistentLineRenderer;
    // Line Renderer 2
    private LineRenderer persistentLineRenderer2;
    /// <summary>
    /// Line through each edge point, used by GetEdgePointBetweenBlocks2.
    /// </summary>
    private LineRenderer persistentLineRenderer3;

    public CameraOrbit cameraOrbit;

    private void Start()
    {
        // Initialize components
        anim = gameObject.GetComponentInChildren<Animator>();

        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Kinematic, so physics never pushes the character. All movement is done by setting
            // the transform.
            rb.isKinematic = true; // Disable physics interactions
        }

        characterCollider = GetComponent<Collider>();

        // Cached block under the character. It is updated after each move leg and after each path
        // block.
        currentBlock = GetBlockUnderCharacter();

        // Find InputHandler if not assigned
        if (inputHandler == null)
        {
            inputHandler = FindObjectOfType<InputHandler>();
        }

        // Find CameraOrbit if not assigned
        if (cameraOrbit == null)
        {
            cameraOrbit = FindObjectOfType<CameraOrbit>();
        }

        // Find ScoreManager if not assigned
        if (scoreManager == null)
        {
            scoreManager = FindObjectOfType<ScoreManager>();
        }

        // Find FuelManager if not assigned
        if (fuelManager == null)
        {
            fuelManager = FindObjectOfType<FuelManager>();
        }

        // Initialize Line Renderers
        InitializePersistentLineRenderer();
    }

    private void OnTriggerEnter(Collider other)
    {

        if (other.CompareTag("Door"))
        {
        }
    }

    /// <summary>
    /// The list is rebuilt from current AI positions on every check. An AI with no block under it
    /// adds a null entry.
    /// </summary>
    private void UpdateAI()
    {
        // Find all AI controllers in the scene
        AICharacterController[] aiControllers = FindObjectsOfType<AICharacterController>();
        // Update the death blocks list
        deathBlocks.Clear();
        foreach (var ai in aiControllers)
        {
            Block aiBlock = ai.GetBlockUnderCharacter();
            deathBlocks.Add(aiBlock);
        }
    }

    IEnumerator gameOver()
    {
        cameraOrbit.EnableOrbit(true);
        // Removing before adding leaves exactly one subscription, however many times this runs.
        MovementManager.Instance.OnAllCharactersDoneMoving -= showGameOver;
        MovementManager.Instance.OnAllCharactersDoneMoving += showGameOver;
        yield break;
    }

    private void showGameOver()
    {
        UpdateAI();

        // Standing on any block an AI character stands on sets fuel to zero.
        foreach (Block deathBlock in deathBlocks)
        {
            if (currentBlock == deathBlock)
            {
                fuelManager.setFuel(0f);
            }
        }

    }

    private Block GetBlockUnderCharacter()
    {
        Vector3 rayOrigin = transform.position + Vector3.up * 0.1f;
        RaycastHit hit;
        // The ray starts 0.1 above the pivot and reaches 0.9 below it. Physics.Raycast does not
        // report a collider that contains the origin.
        float rayLength = 1f; // Cast ray downwards

        if (Physics.Raycast(rayOrigin, Vector3.down, out hit, rayLength))
        {
            Block block = hit.collider.GetComponent<Block>();
            if (block != null)
            {
                return block;
            }
        }
        return null;
    }

    public void MoveToPosition(Vector3 targetPosition)
    {
        // Get the block at the target position
        Block targetBlock = GetBlockAtPosition(targetPosition);

        if (targetBlock == null)
        {
            return;
        }

        // Adjust the target position to be above the block
        targetPosition = GetAdjustedPositionAboveBlockAtPosition(targetPosition);

        // Check if the target block is different from the current block
        bool isSameBlock = (currentBlock == targetBlock);

        // This call only tests reachability. The result is discarded, and each branch searches
        // again.
        if (FindPath(currentBlock, targetBlock) != null)
        {
            if (isSameBlock)
            {
                // If it's the same block, move directly to the target position
                if (cameraOrbit != null)
                {
                    cameraOrbit.EnableOrbit(false);
                }

                if (movementCoroutine != null)
                {
                    StopCoroutine(movementCoroutine);
                }

                movementCoroutine = StartCoroutine(MoveToPositionCoroutine(transform.position, targetPosition, false));
                cameraOrbit.EnableOrbit(true);
                // This does not check immediately. It only arms the check for when MovementManager
                // reports that all characters are done.
                StartCoroutine(gameOver());
            }
            else
            {
                
                float currentBlockY = currentBlock.transform.position.y;
                
                // A higher target takes the player-line route. A target at the same height or
                // lower takes the clicked-point route.
                if (targetBlock.transform.position.y > currentBlockY)
                {
                    // If it's a different block, calculate and move to the target position
                    if (cameraOrbit != null)
                    {
                        cameraOrbit.EnableOrbit(false);
                    }
                    UpdatePersistentLine();
                    // The teleport happens before the path walk, so every edge point takes its Y
                    // from the raised position.
                    TeleportAlongAxisToBlockHeight(targetBlock);
                    // Find the path between current block and target block
                    List<Block> path = FindPath(currentBlock, targetBlock);

                    // Check if there's a valid path
                    if (path.Count == 1)
                    {
                        // Multiplier is 1 for a one-block path and twice the length otherwise. For
                        // example, 3 blocks gives 6.
                        scoreManager.SetMultiplier(path.Count);
                    }

                    if (path.Count > 1)
                    {
                        scoreManager.SetMultiplier(path.Count*2);
                    }

                    if (path != null)
                    {
                        if (movementCoroutine != null)
                        {
                            StopCoroutine(movementCoroutine);
                        }
                        movementCoroutine = StartCoroutine(MoveAlongPath(path, targetPosition));
                    }
                }
                else {
                    if (cameraOrbit != null)
                    {
                        cameraOrbit.EnableOrbit(false);
                    }
                    UpdatePersistentLine2(targetPosition);
                    List<Block> path = FindPath2(currentBlock, targetBlock);

                    // Check if there's a valid path
                    if (path.Count == 1)
                    {
                        scoreManager.SetMultiplier(path.Count);
                    }

                    if (path.Count > 1)
                    {
                        scoreManager.SetMultiplier(path.Count * 2);
                    }

                    if (path != null)
                    {
                        if (movementCoroutine != null)
                        {
                            StopCoroutine(movementCoroutine);
                        }
                        // The walk's last waypoint sits one unit above the block being left, on
                        // the camera line through the clicked point.
                        Vector3 finalTargetPos = UpdateFinalTargetPos2(currentBlockY+1);
                        movementCoroutine = StartCoroutine(MoveAlongPath2(path, finalTargetPos, targetPosition));
                    }
                }
            }
        }
    }
    // Ensure the persistent Line Renderer for movement is initialized
    private void InitializePersistentLineRenderer()
    {
        if (persistentLineRenderer == null)
        {
            GameObject lineObj = new GameObject("PersistentMovementLine");
            persistentLineRenderer = lineObj.AddComponent<LineRenderer>();

            // Without lineMaterial, each renderer gets its own new material.
            persistentLineRenderer.material = lineMaterial != null ? lineMaterial : new Material(Shader.Find("Sprites/Default"));
            persistentLineRenderer.startColor = lineColor;
            persistentLineRenderer.endColor = lineColor;
            persistentLineRenderer.startWidth = lineWidth;
            persistentLineRenderer.endWidth = lineWidth;
            persistentLineRenderer.positionCount = 2;
            persistentLineRenderer.useWorldSpace = true;
        }
    }

    // Update the persistent Line Renderer to follow player
    private void UpdatePersistentLine()
    {
        if (Camera.main == null)
        {
            return;
        }

        // Destroyed renderers compare equal to null in Unity, so the line is rebuilt after
        // RemoveAllLineRenderers.
        if (persistentLineRenderer == null)
        {
            InitializePersistentLineRenderer();
        }

        // Define the line based on the player's position and camera forward direction
        Vector3 lineCenter = transform.position; // Player's current position
        // The line is centred on the player along the camera forward. Each end lies lineLength / 2
        // away, 50000 by default.
        Vector3 lineDirection = Camera.main.transform.forward;

        // Start and end points of the line
        Vector3 startPoint = lineCenter - lineDirection * (lineLength / 2f);
        Vector3 endPoint = lineCenter + lineDirection * (lineLength / 2f);

        // Update the existing Line Renderer
        persistentLineRenderer.SetPosition(0, startPoint);
        persistentLineRenderer.SetPosition(1, endPoint);
    }

    // Teleport along the line's axis to match the target block's position

    private void TeleportAlongAxisToBlockHeight(Block targetBlock)
    {
        if (persistentLineRenderer == null)
        {
            return;
        }

        // Get start and end points of the line
        Vector3 startPoint = persistentLineRenderer.GetPosition(0);
        Vector3 endPoint = persistentLineRenderer.GetPosition(1);

        // Calculate the target Y position (block height)
        float targetY = targetBlock.transform.position.y + GetCharacterHeight() / 2f + 1.05f;

        // Find the point on the line axis that corresponds to the target Y position
        float yDifference = endPoint.y - startPoint.y;

        // A horizontal camera forward gives a flat line with no unique point at targetY, so only Y
        // is set.
        if (Mathf.Abs(yDifference) < 0.0001f)
        {
            // If the line is flat, adjust the player's Y position directly
            Vector3 currentPosition = transform.position;
            currentPosition.y = targetY;
            transform.position = currentPosition;
        }
        else
        {
            // Calculate the interpolation factor based on the Y position
            float t = (targetY - startPoint.y) / yDifference;

            // Ensure t is within the line's bounds
            t = Mathf.Clamp(t, 0f, 1f);

            // Calculate the target position on the line
            Vector3 teleportPosition = Vector3.Lerp(startPoint, endPoint, t);

            // Teleport the player
            transform.position = teleportPosition;
        }
    }

    // Retrieve the block at a given position by casting a ray downward
    private Block GetBlockAtPosition(Vector3 position)
    {
        // The ray covers 10 units above to 10 units below the point. Only the first hit is tested,
        // so a non-Block hit returns null even if a Block lies below it.
        Vector3 rayOrigin = position + Vector3.up * 10f;
        RaycastHit hit;
        float rayLength = 20f;

        if (Physics.Raycast(rayOrigin, Vector3.down, out hit, rayLength))
        {
            Block block = hit.collider.GetComponent<Block>();
            if (block != null)
            {
                return block;
            }
        }
        return null;
    }

    private List<Block> FindPath(Block startBlock, Block endBlock)
    {
        Queue<Block> queue = new Queue<Block>();
        Dictionary<Block, Block> cameFrom = new Dictionary<Block, Block>();
        // Visited is keyed by rounded X,Z, so blocks stacked in one column count as a single node.
        // Only the first one reached is expanded.
        HashSet<string> visited = new HashSet<string>();

        queue.Enqueue(startBlock);
        visited.Add(GetBlockIdentifier(startBlock));

        while (queue.Count > 0)
        {
            Block current = queue.Dequeue();

            if (AreBlocksOnSameXZ(current, endBlock))
            {
                List<Block> path = new List<Block>();
                // The goal test matches on rounded X and Z, not identity, so the dequeued block
                // may differ from endBlock. Its predecessor is copied onto endBlock so the trace
                // starts at endBlock. If the start block itself matches, the predecessor is
                // startBlock and the path is just [endBlock].
                cameFrom[endBlock] = cameFrom.ContainsKey(current) ? cameFrom[current] : startBlock;
                Block traceBlock = endBlock;

                // The path excludes startBlock and ends with endBlock. A broken predecessor chain
                // returns null instead of a partial path.
                while (traceBlock != startBlock)
                {
                    path.Add(traceBlock);
                    if (!cameFrom.ContainsKey(traceBlock))
                    {
                        return null;
                    }
                    traceBlock = cameFrom[traceBlock];
                }

                path.Reverse();
                return path;
            }

            foreach (Block neighbor in current.connectedBlocks)
            {
                string neighborId = GetBlockIdentifier(neighbor);
                if (!visited.Contains(neighborId))
                {
                    visited.Add(neighborId);
                    cameFrom[neighbor] = current;
                    queue.Enqueue(neighbor);
                }
            }
        }

        // No reachable column: the orbit is re-enabled and the AI check is armed before returning
        // null.
        cameraOrbit.EnableOrbit(true);
        StartCoroutine(gameOver());
        return null;
    }

    private string GetBlockIdentifier(Block block)
    {
        Vector3 pos = block.transform.position;
        // Mathf.RoundToInt rounds .5 to the even integer. For example, (2.5, y, -3.5) gives "2,
        // -4".
        return $"{Mathf.RoundToInt(pos.x)}, {Mathf.RoundToInt(pos.z)}";
    }

    private bool AreBlocksOnSameXZ(Block block1, Block block2)
    {
        Vector3 pos1 = block1.transform.position;
        Vector3 pos2 = block2.transform.position;
        return Mathf.RoundToInt(pos1.x) == Mathf.RoundToInt(pos2.x) &&
               Mathf.RoundToInt(pos1.z) == Mathf.RoundToInt(pos2.z);
    }

    IEnumerator MoveAlongPath(List<Block> path, Vector3 finalTargetPosition)
    {
        isAutoMoving = true;

        Vector3 currentPos = transform.position;

        for (int i = 0; i < path.Count; i++)
        {
            Block nextBlock = path[i];
            List<Vector3> waypoints = new List<Vector3>();

            // Arguments are (next, current), so the point lies on the next block's side that faces
            // the block being left.
            Vector3 edgePoint = GetEdgePointBetweenBlocks(nextBlock, currentBlock);
            waypoints.Add(edgePoint);

            if (i == path.Count - 1)
            {
                // Last block
                waypoints.Add(finalTargetPosition);
            }

            foreach (Vector3 waypoint in waypoints)
            {
                yield return MoveToPositionCoroutine(currentPos, waypoint);
                currentPos = waypoint;

                // isCollected is set after the first waypoint, so a block with two waypoints still
                // scores only once. Blocks collected on earlier moves score nothing.
                if (scoreManager != null && !nextBlock.isCollected)
                {
                    scoreManager.AddPoints(1); // Adjust point value as needed
                }

                // Mark the block as collected and update its color
                nextBlock.isCollected = true;
                nextBlock.ToggleColor(true);
            }

            // This overrides the raycast result from MoveToPositionCoroutine, so the next edge
            // point is measured from the path block.
            currentBlock = nextBlock; // Update the current block
        }

        isAutoMoving = false;
        RemoveAllLineRenderers();
        Debug.Log("Done Moving");
        StartCoroutine(gameOver());
    }

    public Vector3 GetAdjustedPositionAboveBlock(Block block)
    {
        Collider blockCollider = block.GetComponent<Collider>();
        if (blockCollider == null)
        {
            return block.transform.position + new Vector3(0f, 1f, 0f);
        }

        float blockTopY = blockCollider.bounds.max.y;
        float characterHalfHeight = characterCollider.bounds.size.y / 2f;
        // Example: collider top 1 and character height 2 give Y 1 + 1 + 0.05 = 2.05. Without a
        // block collider the result is the block centre plus 1.
        return new Vector3(block.transform.position.x, blockTopY + characterHalfHeight + 0.05f, block.transform.position.z);
    }

    // Adjust the target position to be above the block at the given position
    private Vector3 GetAdjustedPositionAboveBlockAtPosition(Vector3 position)
    {
        // Get the block at the position
        Block targetBlock = GetBlockAtPosition(position);

        if (targetBlock == null)
        {
            return position;
        }

        Collider blockCollider = targetBlock.GetComponent<Collider>();

        if (blockCollider == null)
        {
            return position;
        }

        // Requires characterCollider. Example: top 3 and height 1.8 give Y 3.95.
        float blockTopY = blockCollider.bounds.max.y;
        float characterHalfHeight = characterCollider.bounds.size.y / 2f;

        position.y = blockTopY + characterHalfHeight + 0.05f; // Slight adjustment to prevent overlap

        return position;
    }

    /// <summary>
    /// Stops only the tracked coroutine. Coroutines started without assignment, such as gameOver,
    /// keep running.
    /// </summary>
    public void StopAllMovements()
    {
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
        isAutoMoving = false;
        isMovementLocked = false;
    }

    // Optional method to retrieve character height (useful for debugging or further adjustments)
    public float GetCharacterHeight()
    {
        if (characterCollider != null)
        {
            return characterCollider.bounds.size.y;
        }
        // Teleport height falls back to 2 when the character has no collider.
        return 2f; // Default height if collider is missing
    }

    private IEnumerator MoveToPositionCoroutine(Vector3 startPosition, Vector3 endPosition, bool isFinalMovement = false)
    {
        anim.SetInteger("AnimationPar", 1);
        // Duration uses horizontal distance only. Y jumps to endPosition.y on the first frame.
        // Example: 10 units at moveSpeed 5 takes 2 s.
        float distance = Vector3.Distance(new Vector3(startPosition.x, 0, startPosition.z), new Vector3(endPosition.x, 0, endPosition.z));
        float duration = distance / moveSpeed;
        float elapsedTime = 0f;

        float targetY = endPosition.y;

        // With zero horizontal distance the duration is 0. The loop is skipped and only the final
        // snap runs.
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / duration);
            t = Mathf.SmoothStep(0f, 1f, t);

            float newX = Mathf.Lerp(startPosition.x, endPosition.x, t);
            float newZ = Mathf.Lerp(startPosition.z, endPosition.z, t);

            transform.position = new Vector3(newX, targetY, newZ);

            Vector3 targetDirection = new Vector3(endPosition.x - startPosition.x, 0, endPosition.z - startPosition.z);
            if (targetDirection != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(targetDirection);
                // t reaches 1 on the last frame, so the character always ends facing the move
                // direction.
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, t);
            }

            yield return null;
        }

        transform.position = new Vector3(endPosition.x, targetY, endPosition.z);


        // The block below is re-read by raycast after every leg.
        currentBlock = GetBlockUnderCharacter();

        // Only MoveDirectlyToFinishLine passes true in the shown callers.
        if (isFinalMovement)
        {
            OnMovementComplete?.Invoke();
            fuelManager.LockFuelToMax();
            isAutoMoving = false;
        }

        anim.SetInteger("AnimationPar", 0);
    }

    public void MoveDirectlyToFinishLine(Vector3 finishPosition)
    {
        // The lock is cleared only by StopAllMovements.
        isMovementLocked = true;

        if (inputHandler != null)
        {
            inputHandler.enabled = false;
        }

        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
        }
        // Passing true makes arrival raise OnMovementComplete and call LockFuelToMax.
        movementCoroutine = StartCoroutine(MoveToPositionCoroutine(transform.position, finishPosition, true));
    }

    Vector3 GetEdgePointBetweenBlocks(Block fromBlock, Block toBlock)
    {
        Collider fromCollider = fromBlock.GetComponent<Collider>();
        Collider toCollider = toBlock.GetComponent<Collider>();

        if (fromCollider == null || toCollider == null)
        {
            return fromBlock.transform.position;
        }

        Bounds fromBounds = fromCollider.bounds;

        // Extents are scaled per axis. For a diagonal direction (0.707, 0, 0.707) with extents
        // 0.5, the offset is about 0.354 on each axis, inside the box rather than at its corner.
        Vector3 direction = (toBlock.transform.position - fromBlock.transform.position);
        direction.y = 0; // Keep movement on horizontal plane
        direction.Normalize();

        // Blocks sharing X and Z give a zero direction after flattening. The centre of fromBlock
        // is used instead.
        if (direction == Vector3.zero)
        {
            return fromBlock.transform.position;
        }

        // Calculate the edge position by moving in the direction from the center of the fromBlock
        Vector3 edgePosition = fromBlock.transform.position + new Vector3(direction.x * fromBounds.extents.x, 0, direction.z * fromBounds.extents.z);

        // Pull the point slightly back toward the center
        float adjustment = 0.01f; // Adjust this value to control how much to pull back
        edgePosition -= direction * adjustment;

        // Set Y position to current player's height to prevent mid-air position
        edgePosition.y = transform.position.y;

        return edgePosition;
    }

    // Ensure the persistent Line Renderer for movement is initialized
    private void InitializePersistentLineRenderer2()
    {
        if (persistentLineRenderer2 == null)
        {
            GameObject lineObj = new GameObject("PersistentMovementLine2");
            persistentLineRenderer2 = lineObj.AddComponent<LineRenderer>();

            persistentLineRenderer2.material = lineMaterial != null ? lineMaterial : new Material(Shader.Find("Sprites/Default"));
            persistentLineRenderer2.startColor = lineColor;
            persistentLineRenderer2.endColor = lineColor;
            persistentLineRenderer2.startWidth = lineWidth;
            persistentLineRenderer2.endWidth = lineWidth;
            persistentLineRenderer2.positionCount = 2;
            persistentLineRenderer2.useWorldSpace = true;
        }
    }


    private void UpdatePersistentLine2(Vector3 clickedPosition)
    {
        if (Camera.main == null)
        {
            return;
        }

        if (persistentLineRenderer2 == null)
        {
            InitializePersistentLineRenderer2();
        }

        // Define the line based on the clicked position and camera forward direction
        Vector3 lineCenter = clickedPosition; // Clicked position
        // Same as the first line, but centred on the clicked position.
        Vector3 lineDirection = Camera.main.transform.forward;

        // Start and end points of the line
        Vector3 startPoint = lineCenter - lineDirection * (lineLength / 2f);
        Vector3 endPoint = lineCenter + lineDirection * (lineLength / 2f);

        // Update the existing Line Renderer
        persistentLineRenderer2.SetPosition(0, startPoint);
        persistentLineRenderer2.SetPosition(1, endPoint);
    }

    /// <summary>
    /// Same search and failure handling as FindPath.
    /// </summary>
    private List<Block> FindPath2(Block startBlock, Block endBlock)
    {
        Queue<Block> queue = new Queue<Block>();
        Dictionary<Block, Block> cameFrom = new Dictionary<Block, Block>();
        HashSet<string> visited = new HashSet<string>();

        queue.Enqueue(startBlock);
        visited.Add(GetBlockIdentifier(startBlock));

        while (queue.Count > 0)
        {
            Block current = queue.Dequeue();

            if (AreBlocksOnSameXZ(current, endBlock))
            {
                List<Block> path = new List<Block>();
                cameFrom[endBlock] = cameFrom.ContainsKey(current) ? cameFrom[current] : startBlock;
                Block traceBlock = endBlock;

                while (traceBlock != startBlock)
                {
                    path.Add(traceBlock);
                    if (!cameFrom.ContainsKey(traceBlock))
                    {
                        return null;
                    }
                    traceBlock = cameFrom[traceBlock];
                }

                path.Reverse();
                return path;
            }

            foreach (Block neighbor in current.connectedBlocks)
            {
                string neighborId = GetBlockIdentifier(neighbor);
                if (!visited.Contains(neighborId))
                {
                    visited.Add(neighborId);
                    cameFrom[neighbor] = current;
                    queue.Enqueue(neighbor);
                }
            }
        }

        cameraOrbit.EnableOrbit(true);
        StartCoroutine(gameOver());
        return null;
    }

    private Vector3 UpdateFinalTargetPos2(float targetY)
    {
        if (currentBlock == null)
        {
            return Vector3.zero;
        }

        if (persistentLineRenderer2 == null)
        {
            return Vector3.zero;
        }

        // Get start and end points of the line
        Vector3 lineStart = persistentLineRenderer2.GetPosition(0);
        // Example: forward.y -0.6 and clicked y 2.05 put the ends at 30002.05 and -29997.95. A
        // target of 1 gives t ≈ 0.50002, just past the clicked point along the camera forward.
        Vector3 lineEnd = persistentLineRenderer2.GetPosition(1);

        // Calculate the difference in Y positions
        float deltaY = lineEnd.y - lineStart.y;

        // Check if the line is flat
        if (Mathf.Abs(deltaY) < 0.0001f)
        {
            // If the line has no height variation, check if it matches the target Y
            if (Mathf.Approximately(lineStart.y, targetY))
            {
                return lineStart; // Return start point as intersection
            }
            else
            {
                return Vector3.zero; // No valid intersection
            }
        }

        // Calculate the interpolation factor (t) for the target Y
        float t = (targetY - lineStart.y) / deltaY;

        // Check if the intersection is within the bounds of the line
        if (t < 0f || t > 1f)
        {
            return Vector3.zero; // Intersection is outside the line bounds
        }

        // Calculate the intersection point
        Vector3 intersectionPosition = Vector3.Lerp(lineStart, lineEnd, t);

        return intersectionPosition;
    }


    IEnumerator MoveAlongPath2(List<Block> path, Vector3 finalTargetPosition, Vector3 clickedPosition)
    {
        isAutoMoving = true;

        Vector3 currentPos = transform.position;

        for (int i = 0; i < path.Count; i++)
        {
            Block nextBlock = path[i];
            List<Vector3> waypoints = new List<Vector3>();

            Vector3 edgePoint = GetEdgePointBetweenBlocks2(nextBlock, currentBlock);
            waypoints.Add(edgePoint);

            if (i == path.Count - 1)
            {
                // Last block
                waypoints.Add(finalTargetPosition);
            }

            foreach (Vector3 waypoint in waypoints)
            {
                yield return MoveToPositionCoroutine(currentPos, waypoint);
                currentPos = waypoint;

                if (scoreManager != null && !nextBlock.isCollected)
                {
                    scoreManager.AddPoints(1); // Adjust point value as needed
                }

                // Mark the block as collected and update its color
                nextBlock.isCollected = true;
                nextBlock.ToggleColor(true);
            }

            currentBlock = nextBlock; // Update the current block
        }

        // The character ends exactly on the clicked position, which replaces the line-intersection
        // waypoint.
        TeleportAlongAxisToBlockHeight3(clickedPosition);
        isAutoMoving = false;
        RemoveAllLineRenderers();
        cameraOrbit.EnableOrbit(true);
        StartCoroutine(gameOver());
    }

    private Vector3 GetEdgePointBetweenBlocks2(Block fromBlock, Block toBlock)
    {
        Collider fromCollider = fromBlock.GetComponent<Collider>();
        Collider toCollider = toBlock.GetComponent<Collider>();

        if (fromCollider == null || toCollider == null)
        {
            return fromBlock.transform.position;
        }

        Bounds fromBounds = fromCollider.bounds;

        Vector3 direction = (toBlock.transform.position - fromBlock.transform.position);
        direction.y = 0; // Keep movement on horizontal plane
        direction.Normalize();

        if (direction == Vector3.zero)
        {
            return fromBlock.transform.position;
        }

        // Calculate the edge position by moving in the direction from the center of the fromBlock
        Vector3 edgePosition = fromBlock.transform.position + new Vector3(direction.x * fromBounds.extents.x, 0, direction.z * fromBounds.extents.z);

        // Pull the point slightly back toward the center
        float adjustment = 0.01f; // Adjust this value to control how much to pull back
        edgePosition -= direction * adjustment;

        // Set Y position one unit above the from block
        edgePosition.y = fromBlock.transform.position.y + 1f;

        InitializePersistentLineRenderer3();
        UpdatePersistentLine3(edgePosition);

        float currentBlockY = currentBlock.transform.position.y;
        edgePosition = UpdateFinalTargetPos3(currentBlockY + 1);

        return edgePosition;
    }


    private Vector3 UpdateFinalTargetPos3(float targetY)
    {
        if (currentBlock == null)
        {
            return Vector3.zero;
        }

        if (persistentLineRenderer3 == null)
        {
            return Vector3.zero;
        }

        // Get start and end points of the line
        Vector3 lineStart = persistentLineRenderer3.GetPosition(0);
        Vector3 lineEnd = persistentLineRenderer3.GetPosition(1);

        // Calculate the difference in Y positions
        float deltaY = lineEnd.y - lineStart.y;

        // Check if the line is flat
        if (Mathf.Abs(deltaY) < 0.0001f)
        {
            // If the line has no height variation, check if it matches the target Y
            if (Mathf.Approximately(lineStart.y, targetY))
            {
                return lineStart; // Return start point as intersection
            }
            else
            {
                return Vector3.zero; // No valid intersection
            }
        }

        // Calculate the interpolation factor (t) for the target Y
        float t = (targetY - lineStart.y) / deltaY;

        // Check if the intersection is within the bounds of the line
        if (t < 0f || t > 1f)
        {
            return Vector3.zero; // Intersection is outside the line bounds
        }

        // Calculate the intersection point
        Vector3 intersectionPosition = Vector3.Lerp(lineStart, lineEnd, t);

        return intersectionPosition;
    }

    /// <summary>
    /// Same as the other lines, but centred on the given edge point.
    /// </summary>
    private void UpdatePersistentLine3(Vector3 edgePosition)
    {
        if (Camera.main == null)
        {
            return;
        }

        if (persistentLineRenderer3 == null)
        {
            InitializePersistentLineRenderer3();
        }

        // Define the line based on the edge position and camera forward direction
        Vector3 lineCenter = edgePosition; // Edge position
        Vector3 lineDirection = Camera.main.transform.forward;

        // Start and end points of the line
        Vector3 startPoint = lineCenter - lineDirection * (lineLength / 2f);
        Vector3 endPoint = lineCenter + lineDirection * (lineLength / 2f);

        // Update the existing Line Renderer
        persistentLineRenderer3.SetPosition(0, startPoint);
        persistentLineRenderer3.SetPosition(1, endPoint);
    }

    private void InitializePersistentLineRenderer3()
    {
        if (persistentLineRenderer3 == null)
        {
            GameObject lineObj = new GameObject("PersistentMovementLine2");
            persistentLineRenderer3 = lineObj.AddComponent<LineRenderer>();

            persistentLineRenderer3.material = lineMaterial != null ? lineMaterial : new Material(Shader.Find("Sprites/Default"));
            persistentLineRenderer3.startColor = lineColor;
            persistentLineRenderer3.endColor = lineColor;
            persistentLineRenderer3.startWidth = lineWidth;
            persistentLineRenderer3.endWidth = lineWidth;
            persistentLineRenderer3.positionCount = 2;
            persistentLineRenderer3.useWorldSpace = true;
        }
    }

    /// <summary>
    /// Sets the position exactly, with no line or height lookup.
    /// </summary>
    private void TeleportAlongAxisToBlockHeight3(Vector3 targetPosition)
    {
        transform.position = targetPosition;
    }


    /// <summary>
    /// The context menu entry lets this run from the Inspector.
    /// </summary>
    [ContextMenu("REMOVE LINES")]
    public void RemoveAllLineRenderers()
    {
        // Find all GameObjects with a LineRenderer component
        LineRenderer[] lineRenderers = FindObjectsOfType<LineRenderer>();

        // Every LineRenderer in the scene is destroyed, including ones this class did not create.
        // The Update methods recreate their own lines on next use.
        foreach (LineRenderer lineRenderer in lineRenderers)
        {
            if (lineRenderer != null)
            {
                // Destroy the GameObject (and its attached LineRenderer)
                Destroy(lineRenderer.gameObject);
            }
        }

    }
}
