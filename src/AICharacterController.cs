using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AICharacterController : MonoBehaviour
{
    public List<AICharacterController> allAICharacters = new List<AICharacterController>();
    public float moveSpeed = 5f;
    private Animator anim;
    private Block currentBlock;
    private Coroutine movementCoroutine;
    private Collider characterCollider;
    public bool isAutoMoving = false;
    public InputHandler inputHandler;
    public Color lineColor = Color.blue;
    public float lineWidth = 0.05f;
    public float lineLength = 100000f;
    [Header("Line Renderer Settings")]
    public Material lineMaterial;
    private LineRenderer persistentLineRenderer;
    private LineRenderer persistentLineRenderer2;
    private LineRenderer persistentLineRenderer3;
    public CameraOrbit cameraOrbit;
    void OnEnable()
    {
        if (!allAICharacters.Contains(this))
        {
            allAICharacters.Add(this);
        }
        if (inputHandler != null)
        {
            Debug.Log(inputHandler);
            inputHandler.OnPlayerClick += OnPlayerClick;
        }
    }

    void OnDisable()
    {
        if (inputHandler != null)
        {
            inputHandler.OnPlayerClick -= OnPlayerClick;
        }
    }

    void Start()
    {
        anim = gameObject.GetComponentInChildren<Animator>();

        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Movement sets the transform directly, so physics must not move the body.
            rb.isKinematic = true;
        }

        characterCollider = GetComponent<Collider>();

        // MoveToRandomConnectedBlock and MoveToPosition read currentBlock without a null check, so
        // the character needs a block within 0.9 units below it at start.
        currentBlock = GetBlockUnderCharacter();

        // Only subscribes when no handler was assigned. An assigned handler was already subscribed
        // in OnEnable, so this avoids a second subscription.
        if (inputHandler == null)
        {
            inputHandler = FindObjectOfType<InputHandler>();
            if (inputHandler != null)
            {
                inputHandler.OnPlayerClick += OnPlayerClick;
            }
        }

        if (cameraOrbit == null)
        {
            cameraOrbit = FindObjectOfType<CameraOrbit>();
        }

        InitializePersistentLineRenderer();
    }

    void OnPlayerClick()
    {
        // Clicks are ignored while a path move is running.
        if (!isAutoMoving)
        {
            MoveToRandomConnectedBlock();
        }
    }

    /// <summary>
    /// The ray starts 0.1 above the pivot and reaches 0.9 below it. Colliders the ray starts inside
    /// are not reported, so the character's own collider is not returned. Returns null when no
    /// Block is in range.
    /// </summary>
    public Block GetBlockUnderCharacter()
    {
        Vector3 rayStart = transform.position + Vector3.up * 0.1f;
        RaycastHit hit;
        float rayDistance = 1f;

        if (Physics.Raycast(rayStart, Vector3.down, out hit, rayDistance))
        {
            Block block = hit.collider.GetComponent<Block>();
            if (block != null)
            {
                return block;
            }
        }

        return null;
    }
    private void MoveToRandomConnectedBlock()
    {
        if (currentBlock.connectedBlocks.Count == 0)
        {
            return;
        }

        // The upper bound is exclusive, so every connected block can be chosen.
        int randomIndex = Random.Range(0, currentBlock.connectedBlocks.Count);
        Block targetBlock = currentBlock.connectedBlocks[randomIndex];

        Vector3 targetPosition = GetAdjustedPositionAboveBlock(targetBlock);

        MoveToPosition(targetPosition);
    }

    /// <summary>
    /// Chooses one of three moves. For a higher block, it teleports along the camera axis and then
    /// walks the path. For a lower or level block, it walks a path whose waypoints are projected
    /// along the camera axis. For the current block, it steps within it. Does nothing when no block
    /// lies within one unit of the target.
    /// </summary>
    public void MoveToPosition(Vector3 targetPosition)
    {
        // The ray starts one unit above the point and reaches one unit below it.
        Block targetBlock = GetBlockAtPosition(targetPosition);
        if (targetBlock == null)
        {
            return;
        }

        targetPosition = GetAdjustedPositionAboveBlockAtPosition(targetPosition);

        // Проверяем, отличается ли блок, на котором находится персонаж, от блока, по которому сделан щелчок.
        bool differentBlock = currentBlock != targetBlock;

        // Попробуем найти путь, для этого запустим функцию FindPath
        List<Block> path = FindPath(currentBlock, targetBlock);


        if (path != null) // Если пути нет, ничего не делаем
        {
            // Если путь найден, действуем в зависимости от логики:
            if (differentBlock)
            {
                // Если щелчок по другому блоку:
                // Проверяем, по какому блоку щелчок: если по блоку выше текущего, выполняем класс 1.
                float currentBlockY = currentBlock.transform.position.y;
                // Strictly higher only; a block at the same height takes the second branch.
                if (targetBlock.transform.position.y > currentBlockY)
                {
                    // Класс 1: Щелчок по блоку выше текущего
                    if (cameraOrbit != null)
                    {
                        cameraOrbit.EnableOrbit(false);
                        MovementManager.Instance.RegisterMovementStart(this);
                    }

                    // Обновляем линию
                    UpdatePersistentLine();

                    // Телепортируем персонажа вдоль линии на высоту блока, по которому сделан щелчок
                    TeleportAlongAxisToBlockHeight(targetBlock);

                    // Используем существующий путь
                    if (path != null)
                    {
                        if (movementCoroutine != null)
                            StopCoroutine(movementCoroutine);

                        movementCoroutine = StartCoroutine(MoveAlongPath(path, targetPosition));
                    }
                }
                else
                {
                    // Класс 2: Щелчок по блоку ниже или на том же уровне
                    if (cameraOrbit != null)
                    {
                        cameraOrbit.EnableOrbit(false);
                        MovementManager.Instance.RegisterMovementStart(this);
                    }

                    // Используем второй рендерер линии
                    UpdatePersistentLine2(targetPosition);

                    // Ищем путь с FindPath2
                    List<Block> path2 = FindPath2(currentBlock, targetBlock);

                    if (path2 != null)
                    {
                        // Путь найден, используем его
                        if (movementCoroutine != null)
                            StopCoroutine(movementCoroutine);

                        // The target height is one unit above the current block's origin, not
                        // above its collider top.
                        Vector3 finalTargetPos = UpdateFinalTargetPos2(currentBlockY + 1); // Обновляем финальную цель, если нужно

                        movementCoroutine = StartCoroutine(MoveAlongPath2(path2, finalTargetPos, targetPosition));
                    }
                }
            }
            else
            {
                // Если щелчок по тому же блоку, на котором находится персонаж,
                // то двигаемся напрямую к точке в пределах текущего блока.

                if (cameraOrbit != null)
                {
                    cameraOrbit.EnableOrbit(false);
                    MovementManager.Instance.RegisterMovementStart(this);
                }

                // Останавливаем предыдущую корутину
                if (movementCoroutine != null)
                    StopCoroutine(movementCoroutine);

                // Запускаем корутину движения напрямую к целевой позиции (в пределах того же блока)
                movementCoroutine = StartCoroutine(MoveToPositionCoroutine(transform.position, targetPosition, false));

                // StartCoroutine returns at the first yield, so the orbit and the movement end are
                // released while the character is still walking to the target.
                cameraOrbit.EnableOrbit(true);
                MovementManager.Instance.RegisterMovementEnd(this);
            }
        }
    }
    private void InitializePersistentLineRenderer()
    {
        if (persistentLineRenderer == null)
        {
            GameObject lrObj = new GameObject("PersistentMovementLine");
            persistentLineRenderer = lrObj.AddComponent<LineRenderer>();

            // Настройка материала
            persistentLineRenderer.material = lineMaterial != null ? lineMaterial : new Material(Shader.Find("Sprites/Default"));

            // Настройка цветов
            persistentLineRenderer.startColor = lineColor;
            persistentLineRenderer.endColor = lineColor;

            // Настройка толщины
            persistentLineRenderer.startWidth = lineWidth;
            persistentLineRenderer.endWidth = lineWidth;

            // Количество вершин в линии
            persistentLineRenderer.positionCount = 2;

            // Использование мировых координат
            persistentLineRenderer.useWorldSpace = true;
        }
    }
    /// <summary>
    /// The line passes through the character along the camera's forward axis and is lineLength long
    /// in total; with the default 100000, each end is 50000 units away.
    /// TeleportAlongAxisToBlockHeight reads these two endpoints.
    /// </summary>
    private void UpdatePersistentLine()
    {
        if (Camera.main == null)
        {
            return;
        }

        if (persistentLineRenderer == null)
        {
            InitializePersistentLineRenderer();
        }

        // Персонаж находится на текущей позиции
        Vector3 characterPos = transform.position;

        // Направление камеры
        Vector3 cameraForward = Camera.main.transform.forward;

        // Вычисление начальной и конечной точек линии
        Vector3 lineStart = characterPos - cameraForward * (lineLength / 2f);
        Vector3 lineEnd = characterPos + cameraForward * (lineLength / 2f);

        // Установка новых позиций
        persistentLineRenderer.SetPosition(0, lineStart);
        persistentLineRenderer.SetPosition(1, lineEnd);
    }
    /// <summary>
    /// Moves the character along the line set by UpdatePersistentLine until its height is targetY,
    /// so that line must be refreshed first. Leaves the character in place if the renderer was
    /// never created.
    /// </summary>
    private void TeleportAlongAxisToBlockHeight(Block targetBlock)
    {
        if (persistentLineRenderer == null)
        {
            return;
        }

        Vector3 startPoint = persistentLineRenderer.GetPosition(0);
        Vector3 endPoint = persistentLineRenderer.GetPosition(1);

        // Высота, на которую нужно переместить персонажа
        float targetY = targetBlock.transform.position.y + GetCharacterHeight() / 2f + 1.05f;

        // Определяем направление роста высоты линии
        if (Mathf.Abs(endPoint.y - startPoint.y) < 0.0001f)
        {
            // Линия не меняет высоту, телепортируем напрямую по вертикали
            Vector3 newPosition = transform.position;
            newPosition.y = targetY;
            transform.position = newPosition;
        }
        else
        {
            // Линия меняет высоту, интерполируем положение по высоте

            // Вычисляем параметр t для нахождения точки на линии с нужной высотой
            float t = (targetY - startPoint.y) / (endPoint.y - startPoint.y);

            // Ограничиваем t в пределах [0, 1]
            t = Mathf.Clamp(t, 0f, 1f);

            // Вычисляем позицию на линии
            Vector3 targetPositionOnLine = Vector3.Lerp(startPoint, endPoint, t);

            // Телепортируем персонажа на новую позицию
            transform.position = targetPositionOnLine;
        }
    }

    [ContextMenu("REMOVE LINES")]
    private Block GetBlockAtPosition(Vector3 position)
    {
        Vector3 rayStart = position + Vector3.up * 1f;
        RaycastHit hit;
        float rayDistance = 2f;

        if (Physics.Raycast(rayStart, Vector3.down, out hit, rayDistance))
        {
            Block block = hit.collider.GetComponent<Block>();
            if (block != null)
            {
                return block;
            }
        }

        return null;
    }
    /// <summary>
    /// Breadth-first search over connectedBlocks, so the result has the fewest hops. The returned
    /// list excludes startBlock and ends with endBlock. When the queue runs out, it re-enables the
    /// camera orbit and registers the movement end before returning null.
    /// </summary>
    private List<Block> FindPath(Block startBlock, Block endBlock)
    {
        Queue<Block> openSet = new Queue<Block>();
        Dictionary<Block, Block> cameFrom = new Dictionary<Block, Block>();
        // Visited is keyed by rounded XZ, not by block. Only the first block reached in each
        // column is expanded, and blocks stacked above or below it are never queued.
        HashSet<string> visited = new HashSet<string>();

        openSet.Enqueue(startBlock);
        visited.Add(GetBlockIdentifier(startBlock));

        while (openSet.Count > 0)
        {
            Block current = openSet.Dequeue();

            if (AreBlocksOnSameXZ(current, endBlock))
            {
                // Восстанавливаем путь от конечного блока к начальному
                List<Block> path = new List<Block>();
                // The goal test compares rounded XZ only, so current may be a different block in
                // the same column as endBlock. endBlock takes over current's predecessor, so the
                // walk back starts from endBlock itself. If current is startBlock, that
                // predecessor is startBlock and the path is just [endBlock]. If endBlock is
                // startBlock, the path is empty rather than null.
                cameFrom[endBlock] = cameFrom.ContainsKey(current) ? cameFrom[current] : startBlock;
                Block blockTemp = endBlock;
                while (blockTemp != startBlock)
                {
                    path.Add(blockTemp);

                    // Проверяем, существует ли предок для blockTemp
                    if (!cameFrom.ContainsKey(blockTemp))
                    {
                        // Если предка нет, путь построить нельзя.
                        return null;
                    }

                    blockTemp = cameFrom[blockTemp];
                }
                path.Reverse();
                return path;
            }

            // Добавляем соседние блоки в очередь для обхода
            foreach (Block neighbor in current.connectedBlocks)
            {
                string neighborID = GetBlockIdentifier(neighbor);
                if (!visited.Contains(neighborID))
                {
                    visited.Add(neighborID);
                    cameFrom[neighbor] = current;
                    openSet.Enqueue(neighbor);
                }
            }
        }

        // Путь не найден
        cameraOrbit.EnableOrbit(true);
        MovementManager.Instance.RegisterMovementEnd(this);
        return null;
    }

    /// <summary>
    /// Rounds to the nearest integer, with halves going to the even neighbour. For example,
    /// position (2.4, 3, -0.6) gives "2, -1", and x = 2.5 gives 2.
    /// </summary>
    private string GetBlockIdentifier(Block block)
    {
        Vector3 pos = block.transform.position;
        return $"{Mathf.RoundToInt(pos.x)}, {Mathf.RoundToInt(pos.z)}";
    }

    private bool AreBlocksOnSameXZ(Block block1, Block block2)
    {
        Vector3 pos1 = block1.transform.position;
        Vector3 pos2 = block2.transform.position;
        return Mathf.RoundToInt(pos1.x) == Mathf.RoundToInt(pos2.x) && Mathf.RoundToInt(pos1.z) == Mathf.RoundToInt(pos2.z);
    }
    /// <summary>
    /// Each nested yield runs its step to completion before the next one starts. Every path block
    /// is marked collected after each waypoint on it, and the final block gets an extra waypoint at
    /// the adjusted click position.
    /// </summary>
    private IEnumerator MoveAlongPath(List<Block> path, Vector3 finalTargetPosition)
    {
        isAutoMoving = true; // Автоматическое движение активировано

        Vector3 currentPos = transform.position;
        for (int i = 0; i < path.Count; i++)
        {
            Block nextBlock = path[i];
            List<Vector3> waypoints = new List<Vector3>();

            // Добавляем ребро блока (иначе - границу блока, а не его центра)
            Vector3 edgePoint = GetEdgePointBetweenBlocks(nextBlock, currentBlock);
            waypoints.Add(edgePoint);

            // Если это последний блок, добавляем предварительную указанную позицию
            if (i == path.Count - 1)
            {
                waypoints.Add(finalTargetPosition);
            }

            // Перемещаемся к каждой контрольной точке
            foreach (Vector3 waypoint in waypoints)
            {
                yield return MoveToPositionCoroutine(currentPos, waypoint, isFinalMovement: false);
                currentPos = waypoint;

                nextBlock.isCollected = true;
                nextBlock.ToggleColor(true);
            }

            // Обновляем текущий блок после перемещения к блоку
            currentBlock = nextBlock;
        }

        // Завершаем автоматическое движение
        isAutoMoving = false;

        // Paired with RegisterMovementStart in MoveToPosition; the orbit stays disabled until
        // here.
        RemoveAllLineRenderers();
        cameraOrbit.EnableOrbit(true);
        MovementManager.Instance.RegisterMovementEnd(this);
    }
    /// <summary>
    /// Returns the collider top plus half the character's height plus a 0.05 gap; for example, a
    /// top at 0.5 and a 2-unit character give y = 1.55. Needs characterCollider, which is set in
    /// Start.
    /// </summary>
    public Vector3 GetAdjustedPositionAboveBlock(Block block)
    {
        Collider blockCollider = block.GetComponent<Collider>();
        if (blockCollider == null)
        {
            // Если у блока нет коллайдера, просто используем его позицию.
            return block.transform.position + new Vector3(0, 1f, 0);
        }

        // Верхняя грань блока
        float blockTopY = blockCollider.bounds.max.y;

        // Половина высоты персонажа
        float characterHeightOffset = characterCollider.bounds.size.y / 2f;

        // Вычисляем новую позицию
        Vector3 adjustedPosition = new Vector3(
            block.transform.position.x,
            blockTopY + characterHeightOffset + 0.05f,
            block.transform.position.z
        );

        return adjustedPosition;
    }
    /// <summary>
    /// Uses the same height rule as GetAdjustedPositionAboveBlock but keeps the XZ of the given
    /// point. Returns the point unchanged when no block or collider is found.
    /// </summary>
    private Vector3 GetAdjustedPositionAboveBlockAtPosition(Vector3 position)
    {
        Block block = GetBlockAtPosition(position);
        if (block == null)
        {
            return position;
        }

        Collider blockCollider = block.GetComponent<Collider>();
        if (blockCollider == null)
        {
            return position;
        }

        // Верхняя грань блока
        float blockTopY = blockCollider.bounds.max.y;

        // Половина высоты персонажа
        float characterHeightOffset = characterCollider.bounds.size.y / 2f;

        // Корректируем позицию по Y
        position.y = blockTopY + characterHeightOffset + 0.05f;

        return position;
    }
    /// <summary>
    /// Only stops the coroutine and clears the flag; the camera orbit and MovementManager state are
    /// left as they are.
    /// </summary>
    public void StopAllMovements()
    {
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }

        isAutoMoving = false; // обнуляем флаг автоматического движения
    }

    /// <summary>
    /// Falls back to 2 units when Start has not yet stored a collider.
    /// </summary>
    public float GetCharacterHeight()
    {
        if (characterCollider != null)
        {
            return characterCollider.bounds.size.y;
        }
        return 2f;
    }
    /// <summary>
    /// Duration depends only on XZ distance; for example, 3 units at moveSpeed 5 takes 0.6 s. The
    /// height jumps to endPosition.y on the first frame and stays there. With zero XZ distance, the
    /// loop is skipped and the position is set directly.
    /// </summary>
    private IEnumerator MoveToPositionCoroutine(Vector3 startPosition, Vector3 endPosition, bool isFinalMovement = false)
    {
        anim.SetInteger("AnimationPar", 1);
        float distanceXZ = Vector3.Distance(
            new Vector3(startPosition.x, 0, startPosition.z),
            new Vector3(endPosition.x, 0, endPosition.z)
        );

        float duration = distanceXZ / moveSpeed;
        float elapsedTime = 0f;

        float targetY = endPosition.y;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float adjustedT = Mathf.Clamp01(elapsedTime / duration);
            adjustedT = Mathf.SmoothStep(0f, 1f, adjustedT); // Сглаживание

            // Расчёт новой позиции
            float x = Mathf.Lerp(startPosition.x, endPosition.x, adjustedT);
            float z = Mathf.Lerp(startPosition.z, endPosition.z, adjustedT);

            // Установка новой позиции
            transform.position = new Vector3(x, targetY, z);

            // Поворот
            Vector3 direction = new Vector3(endPosition.x - startPosition.x, 0, endPosition.z - startPosition.z);
            if (direction != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(direction);
                // adjustedT grows toward 1, so the rotation has reached the travel direction by
                // the end of the step.
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, adjustedT);
            }

            yield return null;
        }

        // Финальная установка позиции (во избежание мелких ошибок)
        transform.position = new Vector3(endPosition.x, targetY, endPosition.z);

        // Обновляем текущий блок после окончательного перемещения
        currentBlock = GetBlockUnderCharacter();

        // Only the finish-line move clears isAutoMoving here; path movement clears it after its
        // own loop.
        if (isFinalMovement)
        {
            isAutoMoving = false;
            anim.SetInteger("AnimationPar", 0);
        }
        else
        {
            anim.SetInteger("AnimationPar", 0);
        }
    }

    /// <summary>
    /// isFinalMovement makes the coroutine clear isAutoMoving when the character arrives.
    /// </summary>
    public void MoveDirectlyToFinishLine(Vector3 finishPosition)
    {
        // Отключаем возможность кликать
        if (inputHandler != null)
        {
            inputHandler.enabled = false;
        }

        // Останавливаем текущие движения
        if (movementCoroutine != null)
            StopCoroutine(movementCoroutine);

        // Запускаем перемещение напрямую к финишной линии
        movementCoroutine = StartCoroutine(MoveToPositionCoroutine(transform.position, finishPosition, isFinalMovement: true));
    }

    /// <summary>
    /// Called as (nextBlock, currentBlock), so the point lies on the next block's side facing the
    /// current block. The XZ direction is scaled by the collider's half-extents, then pulled 0.01
    /// back toward the next block's centre. With extents 0.5 and direction (1, 0, 0), the point is
    /// centre + (0.49, 0, 0). A diagonal direction (0.707, 0, 0.707) gives about (0.346, 0, 0.346),
    /// inside the corner.
    /// </summary>
    private Vector3 GetEdgePointBetweenBlocks(Block fromBlock, Block toBlock)
    {
        // Получаем мировые координаты коллайдеров блоков
        Collider fromCollider = fromBlock.GetComponent<Collider>();
        Collider toCollider = toBlock.GetComponent<Collider>();

        if (fromCollider == null || toCollider == null)
        {
            return fromBlock.transform.position;
        }

        Bounds fromBounds = fromCollider.bounds;

        // Определяем направление между блоками по XZ
        Vector3 direction = (toBlock.transform.position - fromBlock.transform.position);
        direction.y = 0f;
        direction.Normalize();

        // Если направление нулевое, возвращаем текущий блок
        if (direction == Vector3.zero)
        {
            return fromBlock.transform.position;
        }

        // Вычисляем границу текущего блока в направлении
        Vector3 edgePoint = fromBlock.transform.position + new Vector3(
            direction.x * fromBounds.extents.x,
            0f, // Игнорируем изменение по Y
            direction.z * fromBounds.extents.z
        );

        // Опционально добавляем небольшой отступ, чтобы избежать самоколлизии
        float offset = 0.01f;
        edgePoint -= direction * offset;

        // Удерживаем высоту
        edgePoint.y = transform.position.y;

        return edgePoint;
    }

    void InitializePersistentLineRenderer2()
    {
        if (persistentLineRenderer2 == null)
        {
            GameObject lrObj = new GameObject("PersistentMovementLine2");
            persistentLineRenderer2 = lrObj.AddComponent<LineRenderer>();

            // Настройка материала
            persistentLineRenderer2.material = lineMaterial != null ? lineMaterial : new Material(Shader.Find("Sprites/Default"));

            // Настройка цветов
            persistentLineRenderer2.startColor = lineColor;
            persistentLineRenderer2.endColor = lineColor;

            // Настройка толщины
            persistentLineRenderer2.startWidth = lineWidth;
            persistentLineRenderer2.endWidth = lineWidth;

            // Количество вершин в линии
            persistentLineRenderer2.positionCount = 2;

            // Использование мировых координат
            persistentLineRenderer2.useWorldSpace = true;
        }
    }

    // Обновление линии по нажатой позиции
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

        // Нажатая позиция — центр линии
        Vector3 clickedPos = clickedPosition;

        // Направление камеры
        Vector3 cameraForward = Camera.main.transform.forward;

        // Вычисление начальной и конечной точек линии
        Vector3 lineStart = clickedPos - cameraForward * (lineLength / 2f);
        Vector3 lineEnd = clickedPos + cameraForward * (lineLength / 2f);

        // Установка новых позиций
        persistentLineRenderer2.SetPosition(0, lineStart);
        persistentLineRenderer2.SetPosition(1, lineEnd);
    }

    /// <summary>
    /// Same search as FindPath, including the orbit re-enable and movement end when no path exists.
    /// </summary>
    private List<Block> FindPath2(Block startBlock, Block endBlock)
    {
        Queue<Block> openSet = new Queue<Block>();
        Dictionary<Block, Block> cameFrom = new Dictionary<Block, Block>();
        HashSet<string> visited = new HashSet<string>();

        openSet.Enqueue(startBlock);
        visited.Add(GetBlockIdentifier(startBlock));

        while (openSet.Count > 0)
        {
            Block current = openSet.Dequeue();

            if (AreBlocksOnSameXZ(current, endBlock))
            {
                // Восстанавливаем путь от конечного блока к начальному
                List<Block> path = new List<Block>();
                cameFrom[endBlock] = cameFrom.ContainsKey(current) ? cameFrom[current] : startBlock;
                Block blockTemp = endBlock;
                while (blockTemp != startBlock)
                {
                    path.Add(blockTemp);

                    // Проверяем, существует ли предок для blockTemp
                    if (!cameFrom.ContainsKey(blockTemp))
                    {
                        // Если предка нет, путь построить нельзя.
                        return null;
                    }

                    blockTemp = cameFrom[blockTemp];
                }
                path.Reverse();
                return path;
            }

            // Добавляем соседние блоки в очередь для обхода
            foreach (Block neighbor in current.connectedBlocks)
            {
                string neighborID = GetBlockIdentifier(neighbor);
                if (!visited.Contains(neighborID))
                {
                    visited.Add(neighborID);
                    cameFrom[neighbor] = current;
                    openSet.Enqueue(neighbor);
                }
            }
        }

        // Путь не найден
        cameraOrbit.EnableOrbit(true);
        MovementManager.Instance.RegisterMovementEnd(this);
        return null;
    }
    /// <summary>
    /// Finds where the line through the clicked position crosses height targetY. Returns
    /// Vector3.zero when there is no current block, no line, or the line does not reach that
    /// height; the caller uses the result as given.
    /// </summary>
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


        // Получаем начальную и конечную точки линии
        Vector3 lineStart = persistentLineRenderer2.GetPosition(0);
        Vector3 lineEnd = persistentLineRenderer2.GetPosition(1);

        // Вычисляем диапазон высот
        float lineYRange = lineEnd.y - lineStart.y;

        // Если линия фактически "горизонтальна" (т.е. не меняет высоту)
        if (Mathf.Abs(lineYRange) < 0.0001f)
        {
            // Проверяем, совпадает ли высота
            if (Mathf.Approximately(lineStart.y, targetY))
            {
                return lineStart;
            }
            else
            {
                // Линия не включает требуемую высоту
                return Vector3.zero;
            }
        }

        // Вычисляем параметр t для интерполяции
        float t = (targetY - lineStart.y) / lineYRange;

        // Проверяем, лежит ли targetY в пределах диапазона
        if (t < 0f || t > 1f)
        {
            return Vector3.zero;
        }

        // Интерполируем точку на линии
        Vector3 finalTargetPos = Vector3.Lerp(lineStart, lineEnd, t);

        return finalTargetPos;
    }
    private IEnumerator MoveAlongPath2(List<Block> path, Vector3 finalTargetPosition, Vector3 clickedPosition)
    {
        isAutoMoving = true; // Автоматическое движение активировано

        Vector3 currentPos = transform.position;
        for (int i = 0; i < path.Count; i++)
        {
            Block nextBlock = path[i];
            List<Vector3> waypoints = new List<Vector3>();

            // Добавляем ребро блока (иначе - границу блока, а не его центра)
            Vector3 edgePoint = GetEdgePointBetweenBlocks2(nextBlock, currentBlock);
            waypoints.Add(edgePoint);

            // Если это последний блок, добавляем предварительную указанную позицию
            if (i == path.Count - 1)
            {
                waypoints.Add(finalTargetPosition);
            }

            // Перемещаемся к каждой контрольной точке
            foreach (Vector3 waypoint in waypoints)
            {
                yield return MoveToPositionCoroutine(currentPos, waypoint, isFinalMovement: false);
                currentPos = waypoint;

                nextBlock.isCollected = true;
                nextBlock.ToggleColor(true);
            }

            // Обновляем текущий блок после перемещения к блоку
            currentBlock = nextBlock;
        }

        // Гарантийная установка финальной позиции
        TeleportAlongAxisToBlockHeight3(clickedPosition);

        // Завершаем автоматическое движение
        isAutoMoving = false;

        RemoveAllLineRenderers();
        cameraOrbit.EnableOrbit(true);
        MovementManager.Instance.RegisterMovementEnd(this);
    }
    private Vector3 GetEdgePointBetweenBlocks2(Block fromBlock, Block toBlock)
    {
        // Получаем мировые координаты коллайдеров блоков
        Collider fromCollider = fromBlock.GetComponent<Collider>();
        Collider toCollider = toBlock.GetComponent<Collider>();

        if (fromCollider == null || toCollider == null)
        {
            return fromBlock.transform.position;
        }

        Bounds fromBounds = fromCollider.bounds;

        // Определяем направление между блоками по XZ
        Vector3 direction = (toBlock.transform.position - fromBlock.transform.position);
        direction.y = 0f;
        direction.Normalize();

        // Если направление нулевое, возвращаем текущий блок
        if (direction == Vector3.zero)
        {
            return fromBlock.transform.position;
        }

        // Вычисляем границу текущего блока в направлении
        Vector3 edgePoint = fromBlock.transform.position + new Vector3(
            direction.x * fromBounds.extents.x,
            0f, // Игнорируем изменение по Y
            direction.z * fromBounds.extents.z
        );

        // Опционально добавляем небольшой отступ, чтобы избежать самоколлизии
        float offset = 0.01f;
        edgePoint -= direction * offset;

        // Высота над блоком
        edgePoint.y = fromBlock.transform.position.y + 1f;


        InitializePersistentLineRenderer3();
        UpdatePersistentLine3(edgePoint);
        // currentBlock here is the same block MoveAlongPath2 passes as toBlock.
        float currentBlockY = currentBlock.transform.position.y;
        edgePoint = UpdateFinalTargetPos3(currentBlockY + 1);

        return edgePoint;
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


        // Получаем начальную и конечную точки линии
        Vector3 lineStart = persistentLineRenderer3.GetPosition(0);
        Vector3 lineEnd = persistentLineRenderer3.GetPosition(1);

        // Вычисляем диапазон высот
        float lineYRange = lineEnd.y - lineStart.y;

        // Если линия фактически "горизонтальна" (т.е. не меняет высоту)
        if (Mathf.Abs(lineYRange) < 0.0001f)
        {
            // Проверяем, совпадает ли высота
            if (Mathf.Approximately(lineStart.y, targetY))
            {
                return lineStart;
            }
            else
            {
                return Vector3.zero;
            }
        }

        // Вычисляем параметр t для интерполяции
        float t = (targetY - lineStart.y) / lineYRange;

        // Проверяем, лежит ли targetY в пределах диапазона
        if (t < 0f || t > 1f)
        {
            return Vector3.zero;
        }

        // Интерполируем точку на линии
        Vector3 finalTargetPos = Vector3.Lerp(lineStart, lineEnd, t);

        return finalTargetPos;
    }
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

        // Точка на грани — центр линии
        Vector3 edgePos = edgePosition;

        // Направление камеры
        Vector3 cameraForward = Camera.main.transform.forward;

        // Вычисление начальной и конечной точек линии
        Vector3 lineStart = edgePos - cameraForward * (lineLength / 2f);
        Vector3 lineEnd = edgePos + cameraForward * (lineLength / 2f);

        // Установка новых позиций
        persistentLineRenderer3.SetPosition(0, lineStart);
        persistentLineRenderer3.SetPosition(1, lineEnd);
    }

    void InitializePersistentLineRenderer3()
    {
        if (persistentLineRenderer3 == null)
        {
            GameObject lrObj = new GameObject("PersistentMovementLine2");
            persistentLineRenderer3 = lrObj.AddComponent<LineRenderer>();

            // Настройка материала
            persistentLineRenderer3.material = lineMaterial != null ? lineMaterial : new Material(Shader.Find("Sprites/Default"));

            // Настройка цветов
            persistentLineRenderer3.startColor = lineColor;
            persistentLineRenderer3.endColor = lineColor;

            // Настройка толщины
            persistentLineRenderer3.startWidth = lineWidth;
            persistentLineRenderer3.endWidth = lineWidth;

            // Количество вершин в линии
            persistentLineRenderer3.positionCount = 2;

            // Использование мировых координат
            persistentLineRenderer3.useWorldSpace = true;
        }
    }
    /// <summary>
    /// Places the character exactly on the clicked position, already adjusted above its block,
    /// after the path ends.
    /// </summary>
    private void TeleportAlongAxisToBlockHeight3(Vector3 targetPosition)
    {
        transform.position = targetPosition;
    }

    // Removes all LineRenderer objects from the scene
    public void RemoveAllLineRenderers()
    {
        LineRenderer[] allLineRenderers = GameObject.FindObjectsOfType<LineRenderer>();
        foreach (var lr in allLineRenderers)
        {
            if (lr != null)
            {
                Destroy(lr.gameObject);
            }
        }
    }


}
