// The host's part: one level built as a loaded scene would hold it, wired as the inspector would wire it.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Level
{
    /// <summary>
    /// Blocks by their name, as Blocks makes them; Join, Top and Screen look them up by that name.
    /// </summary>
    public readonly Dictionary<string, Block> blocks = new Dictionary<string, Block>();
    public CustomCharacterController player;
    public AICharacterController ai;
    public Camera camera;
    public CameraOrbit cameraOrbit;
    public CameraTransition cameraTransition;
    public ScoreManager scoreManager;
    public FuelManager fuelManager;
    public GameObject gameOverCanvas;
    public Collectible collectible;
    public AIInfo aiInfo;
    public CombineInfo combineInfo;

    public static Level Build()
    {
        // Every new GameObject adds itself to Engine.objects, so the engine is cleared before
        // anything is made.
        Engine.Clear();
        Level level = new Level();
        level.Blocks();
        // Characters stand at y 1.05: their box, 1 high and centred there, starts at 0.55, just
        // above the block tops at 0.5, so the boxes do not overlap.
        level.player = Character("Player", new Vector3(0, 1.05f, 0)).AddComponent<CustomCharacterController>();
        // FinalBlockDetector lets only a collider tagged Player set it off.
        level.player.gameObject.tag = "Player";
        level.ai = Character("AI", new Vector3(0, 1.05f, 2)).AddComponent<AICharacterController>();
        level.ai.moveSpeed = 3f;

        GameObject collectible = new GameObject("Collectible");
        collectible.transform.position = new Vector3(0, 1, -1);
        // The collectible sits above C; as a trigger, it is not hit by Raycast.
        Box(collectible, Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f)).isTrigger = true;
        level.collectible = collectible.AddComponent<Collectible>();

        GameObject pivot = new GameObject("Camera Pivot");
        pivot.transform.position = new Vector3(0.5f, 0, -0.5f);
        // The MainCamera tag is what Camera.main looks for when InputHandler turns a click into a
        // ray.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        // A pitch of 35.264 degrees with a yaw of 45 degrees gives the usual isometric view.
        camera.transform.rotation = Quaternion.Euler(35.264f, 45f, 0f);
        level.camera = camera.AddComponent<Camera>();
        level.cameraOrbit = camera.AddComponent<CameraOrbit>();
        level.cameraOrbit.pivot = pivot.transform;
        level.cameraTransition = camera.AddComponent<CameraTransition>();
        level.cameraTransition.pivot = pivot.transform;

        GameObject finish = new GameObject("Finish Point");
        // The finish point is 1.05 above F, just as the characters stand above their blocks.
        finish.transform.position = new Vector3(1, 2.05f, -3);
        Block final = level.blocks["F"];
        // F gets a second box, a trigger one unit higher that spans y 1.5 to 2.5 over F, which a
        // player standing on F at 2.05 overlaps.
        Box(final.gameObject, Vector3.up, new Vector3(1, 1, 1)).isTrigger = true;
        // The detector's cameraTransition stays unset and is found in its Start.
        final.gameObject.AddComponent<FinalBlockDetector>().finishPoint = finish.transform;

        GameObject game = new GameObject("Game");
        game.AddComponent<InputHandler>();
        game.AddComponent<MovementManager>();
        level.scoreManager = game.AddComponent<ScoreManager>();
        level.scoreManager.scoreText = new GameObject("Score Text").AddComponent<TextMeshProUGUI>();
        // FuelManager's uiManager is also left unset and found in its Start; the UIManager made
        // below is the only one there is to find.
        level.fuelManager = game.AddComponent<FuelManager>();
        level.fuelManager.fuelSlider = new GameObject("Fuel Slider").AddComponent<Slider>();
        UIManager uiManager = game.AddComponent<UIManager>();
        // The same canvas object is kept here so that Screen can report whether it is shown.
        level.gameOverCanvas = uiManager.gameOverCanvas = new GameObject("Game Over Canvas");
        level.cameraTransition.uiManager = uiManager;

        level.aiInfo = new GameObject("AI Info").AddComponent<AIInfo>();
        level.combineInfo = new GameObject("Combine Info").AddComponent<CombineInfo>();
        return level;
    }

    // Ground at height 0 with a step down to D; U, a step up that shows beside B2 only in the view, leads to the
    // final block F; Z is joined to nothing.
    void Blocks()
    {
        // Each block is a unit cube centred on its listed position, so its top lies at y + 0.5.
        foreach (var (name, x, y, z) in new[] { ("S", 0, 0, 0), ("B1", 1, 0, 0), ("B2", 2, 0, 0), ("C", 0, 0, -1), ("X", 0, 0, 1),
            ("A", 0, 0, 2), ("D", -1, -1, 0), ("U", 1, 1, -2), ("F", 1, 1, -3), ("Z", -1, 0, 2) })
        {
            GameObject block = new GameObject(name);
            block.transform.position = new Vector3(x, y, z);
            Box(block, Vector3.zero, new Vector3(1, 1, 1));
            block.AddComponent<Renderer>();
            blocks[name] = block.AddComponent<Block>();
        }
        // Join adds links only to the first block's list, so every link is written from both ends.
        Join("S", "B1", "X", "D", "C");
        Join("B1", "S", "B2");
        Join("B2", "B1", "U");
        Join("C", "S");
        Join("X", "S", "A");
        Join("A", "X");
        Join("D", "S");
        Join("U", "B2", "F");
        Join("F", "U");

        // B1 is greyed with #9E9E9E and marked nonInteractive.
        Block grey = blocks["B1"];
        grey.nonInteractive = true;
        MaterialPropertyBlock colour = new MaterialPropertyBlock();
        ColorUtility.TryParseHtmlString("#9E9E9E", out Color value);
        colour.SetColor("_Color", value);
        grey.GetComponent<Renderer>().SetPropertyBlock(colour);
    }

    void Join(string name, params string[] others)
    {
        foreach (string other in others) blocks[name].connectedBlocks.Add(blocks[other]);
    }

    static GameObject Character(string name, Vector3 position)
    {
        GameObject character = new GameObject(name);
        character.transform.position = position;
        Box(character, Vector3.zero, new Vector3(0.5f, 1, 0.5f));
        character.AddComponent<Rigidbody>();
        character.AddComponent<Animator>();
        return character;
    }

    /// <summary>
    /// Returns the box so that callers can make it a trigger.
    /// </summary>
    static BoxCollider Box(GameObject owner, Vector3 center, Vector3 size)
    {
        BoxCollider box = owner.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return box;
    }
}
