// The host's part: runs the level's frames, takes the typed commands and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class Level
{
    /// <summary>
    /// Builds the level and runs one frame before the first screen is printed; after that, each
    /// input line is answered until input ends or a line reads quit.
    /// </summary>
    public static void Main()
    {
        Level level = Build();
        Engine.RunFrame();
        Console.WriteLine(level.Screen());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.WriteLine(level.Command(line));
    }

    // Runs one typed command, then tells what the screen shows (or a one-line answer to a line it does not know).
    public string Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Each word after the first becomes a number, or NaN when it does not parse, so the one
        // and two checks refuse bad arguments. For example, click 120 80 gives [120, 80], while
        // click 120 x gives [120, NaN] and gets the default answer, as does an empty line.
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        bool two = numbers.Length == 2 && !numbers.Any(float.IsNaN), one = numbers.Length == 1 && !float.IsNaN(numbers[0]);
        switch (words.FirstOrDefault())
        {
            case "click" when two:
                Click(new Vector3(numbers[0], numbers[1], 0));
                // A second of frames follows the click so that the moves it starts can play out
                // before the screen is read.
                Wait(1f);
                break;
            case "drag" when two:
                // The right button is held for one frame with the axes at a tenth of the numbers:
                // drag 50 -20 sets Mouse X to 5 and Mouse Y to -2. Both are cleared after that
                // frame so the next one sees no drag.
                Input.mouseButtons[1] = true;
                Input.axes["Mouse X"] = numbers[0] * 0.1f;
                Input.axes["Mouse Y"] = numbers[1] * 0.1f;
                Engine.RunFrame();
                Input.mouseButtons[1] = false;
                Input.axes.Clear();
                break;
            // The key name is matched ignoring case, so key w 30 holds W for 30 frames; a count of
            // zero or less runs no frame.
            case "key" when words.Length == 3 && Enum.TryParse(words[1], true, out KeyCode key) && int.TryParse(words[2], out int frames):
                Input.keys.Add(key);
                for (int i = 0; i < frames; i++) Engine.RunFrame();
                Input.keys.Clear();
                break;
            case "scroll" when one:
                Input.axes["Mouse ScrollWheel"] = numbers[0];
                Engine.RunFrame();
                Input.axes.Clear();
                break;
            case "wait" when one:
                Wait(numbers[0]);
                break;
            // Press does its action inside the guard, before the frame runs; a name it does not
            // know returns false and gets the default answer.
            case "press" when words.Length == 2 && Press(words[1]):
                Engine.RunFrame();
                break;
            default:
                return "unknown command: " + line.Trim() + " (click X Y, drag DX DY, key A|D|W|S N, scroll V, wait S, press aiinfo|combineinfo|rise|stop|lines, quit)";
        }
        return Screen();
    }

    // A left click at a screen point: the button goes down for one frame.
    public void Click(Vector3 screenPoint)
    {
        Input.mousePosition = screenPoint;
        Input.mouseButtons[0] = true;
        Engine.RunFrame();
        Input.mouseButtons[0] = false;
    }

    public void Wait(float seconds)
    {
        // The count is the time divided by the frame length, rounded: if Time.deltaTime were 0.02,
        // wait 1 runs 50 frames, and a time under half a frame runs none.
        for (int i = 0; i < Mathf.RoundToInt(seconds / Time.deltaTime); i++) Engine.RunFrame();
    }

    // The buttons and the context menu that the scene would offer.
    bool Press(string button)
    {
        switch (button)
        {
            case "aiinfo": aiInfo.StartGame(); return true;
            case "combineinfo": combineInfo.StartGame(); return true;
            case "rise": cameraTransition.StartCoroutine(cameraTransition.JustRiseCamera()); return true;
            case "stop": player.StopAllMovements(); ai.StopAllMovements(); return true;
            case "lines": player.RemoveAllLineRenderers(); return true;
        }
        return false;
    }

    /// <summary>
    /// The centre of a block's top face, half a unit above its centre since blocks are unit cubes;
    /// an unknown name throws KeyNotFoundException.
    /// </summary>
    public Vector3 Top(string block) => blocks[block].transform.position + Vector3.up * 0.5f;

    // The whole pixel where a world point shows on the screen.
    public Vector3 At(Vector3 world)
    {
        // The depth is dropped and x and y are rounded, so the point can be typed back as click X
        // Y.
        Vector3 point = camera.WorldToScreenPoint(world);
        return new Vector3(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y), 0);
    }

    /// <summary>
    /// Casts one unit down from 0.1 above the character, a point inside its own box, which Raycast
    /// skips. The player at y 1.05 casts from 1.15 and meets the top of S at 0.5, 0.65 away. With
    /// no box in reach, or one without a Block, the answer is -.
    /// </summary>
    public static string BlockUnder(Component character) =>
        Physics.Raycast(character.transform.position + Vector3.up * 0.1f, Vector3.down, out RaycastHit hit, 1f)
        && hit.collider.GetComponent<Block>() is Block block ? block.name : "-";

    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        MaterialPropertyBlock colour = new MaterialPropertyBlock();
        foreach (Block block in blocks.Values)
        {
            block.GetComponent<Renderer>().GetPropertyBlock(colour);
            Vector3 at = At(Top(block.name));
            screen.AppendLine($"block {block.name,-2} at {at.x + " " + at.y,-8} height {block.transform.position.y,2}  #{ColorUtility.ToHtmlStringRGB(colour.GetColor("_Color"))}");
        }
        screen.AppendLine($"player {player.transform.position} on {BlockUnder(player)}; AI {ai.transform.position} on {BlockUnder(ai)}");
        screen.AppendLine($"{scoreManager.scoreText.text}; fuel {fuelManager.fuelSlider.value.ToString("F1", CultureInfo.InvariantCulture)}; game-over canvas {(gameOverCanvas.activeSelf ? "shown" : "hidden")}");
        // The scene name is null until a scene is loaded, and then shows as -.
        screen.Append($"camera {camera.transform.position}; scene {(SceneManager.GetActiveScene().name ?? "-")}");
        return screen.ToString();
    }
}
