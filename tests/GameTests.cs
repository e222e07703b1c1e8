using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the start's level through the host, as a player would.
public class GameTests
{
    private readonly Level level = Level.Build();

    public GameTests()
    {
        Engine.RunFrame();
    }

    private void Click(string block) => level.Command("click " + Pixel(level.Top(block)));

    private string Pixel(Vector3 world)
    {
        Vector3 pixel = level.At(world);
        return pixel.x + " " + pixel.y;
    }

    private string PlayerBlock => Level.BlockUnder(level.player);
    private int Score => level.scoreManager.score;
    private float Fuel => level.fuelManager.fuelSlider.value;
    private Transform Pivot => level.cameraOrbit.pivot;

    private string Colour(string block)
    {
        MaterialPropertyBlock colour = new MaterialPropertyBlock();
        level.blocks[block].GetComponent<Renderer>().GetPropertyBlock(colour);
        return ColorUtility.ToHtmlStringRGB(colour.GetColor("_Color"));
    }

    [Fact]
    public void WalkingTwoBlocksScoresEachNewBlockTwiceThePathLengthAndTurnsItBlue()
    {
        Click("B2");
        Assert.Equal("B2", PlayerBlock);
        Assert.Equal(8, Score);
        Assert.Equal("A9CCE3", Colour("B2"));
        Assert.Equal("9E9E9E", Colour("B1"));

        Click("B1");
        Assert.Equal("B1", PlayerBlock);
        Assert.Equal(8, Score);
    }

    [Fact]
    public void WalkingDownEndsOnTheLowerBlock()
    {
        Click("D");
        Assert.Equal("D", PlayerBlock);
        Assert.Equal(1, Score);
        Assert.Equal("A9CCE3", Colour("D"));
    }

    [Fact]
    public void ClimbingThroughTheViewEndsOnTheHigherBlock()
    {
        Click("B2");
        Click("U");
        Assert.Equal("U", PlayerBlock);
        Assert.Equal(9, Score);
        Assert.Equal("A9CCE3", Colour("U"));
    }

    [Fact]
    public void ABlockStackedOnAJoinedBlockIsReachedThroughIt()
    {
        level.blocks["Z"].transform.position = new Vector3(1, 1, 0);
        Click("Z");
        Assert.Equal("Z", PlayerBlock);
    }

    [Fact]
    public void AClickWithinTheBlockWalksStraightToThePoint()
    {
        Vector3 start = level.player.transform.position;
        level.Click(level.At(level.Top("S") + new Vector3(0.4f, 0, -0.4f)));
        level.Wait(0.05f);
        Vector3 halfway = level.player.transform.position - start;
        level.Wait(1f);
        Vector3 end = level.player.transform.position - start;
        Assert.Equal(0.4f, end.x, 0.02f);
        Assert.Equal(-0.4f, end.z, 0.02f);
        Assert.Equal(0f, halfway.x * end.z - halfway.z * end.x, 0.001f);
        Assert.InRange(halfway.magnitude, 0.1f, end.magnitude - 0.1f);
        Assert.Equal("S", PlayerBlock);
        Assert.Equal(0, Score);
    }

    [Fact]
    public void AClickThatLeadsNowhereLeavesThePlayerWhereItIs()
    {
        Vector3 player = level.player.transform.position, ai = level.ai.transform.position;
        level.Command("click 10 10");
        Assert.Equal(player, level.player.transform.position);
        Assert.Equal(ai, level.ai.transform.position);

        Click("Z");
        Assert.Equal(player, level.player.transform.position);
        Assert.Equal(0, Score);
        Assert.True(level.cameraOrbit.enabled);
    }

    [Fact]
    public void AClickWhileThePlayerMovesIsIgnored()
    {
        level.Click(level.At(level.Top("B2")));
        level.Click(level.At(level.Top("D")));
        level.Wait(0.2f);
        level.Click(level.At(level.Top("D")));
        level.Wait(1f);
        Assert.Equal("B2", PlayerBlock);
    }

    [Fact]
    public void OnEachClickTheAIMovesToAConnectedBlockAndTheManagerSaysWhenItIsDone()
    {
        int done = 0;
        MovementManager.Instance.OnAllCharactersDoneMoving += () => done++;
        Block from = level.ai.GetBlockUnderCharacter();
        level.Click(level.At(level.Top("B1")));
        level.Wait(0.25f);
        Assert.True(level.ai.isAutoMoving);
        level.Wait(1f);
        Assert.Contains(level.ai.GetBlockUnderCharacter(), from.connectedBlocks);
        Assert.Equal(1, done);

        from = level.ai.GetBlockUnderCharacter();
        Click("B2");
        Assert.Contains(level.ai.GetBlockUnderCharacter(), from.connectedBlocks);
        Assert.Equal(2, done);
        System.Action handlers = (System.Action)typeof(MovementManager).GetField("OnAllCharactersDoneMoving", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MovementManager.Instance);
        Assert.Single(handlers.GetInvocationList(), handler => handler.Target == level.player);
    }

    [Fact]
    public void TheManagerWaitsForTheLastMovingCharacter()
    {
        int done = 0;
        MovementManager.Instance.OnAllCharactersDoneMoving += () => done++;
        MovementManager.Instance.RegisterMovementStart(level.ai);
        MovementManager.Instance.RegisterMovementStart(level.player);
        MovementManager.Instance.RegisterMovementEnd(level.ai);
        Assert.Equal(0, done);
        MovementManager.Instance.RegisterMovementEnd(level.player);
        Assert.Equal(1, done);
    }

    [Fact]
    public void AnAIEndingOnThePlayersBlockEndsTheGame()
    {
        Click("X");
        Assert.Equal("X", PlayerBlock);
        Assert.Equal("X", Level.BlockUnder(level.ai));
        Assert.Equal(0f, Fuel);
        Assert.True(level.gameOverCanvas.activeSelf);
    }

    [Fact]
    public void FuelGoesDownWithTimeStaysWithinItsMaximumAndAtZeroEndsTheGame()
    {
        level.Command("wait 1");
        Assert.Equal(98f, Fuel, 0.1f);
        level.fuelManager.AddFuel(level.fuelManager.fuelIncreaseAmount);
        Assert.Equal(100f, Fuel);
        Assert.False(level.gameOverCanvas.activeSelf);

        level.Command("wait 51");
        Assert.Equal(0f, Fuel);
        Assert.True(level.gameOverCanvas.activeSelf);
    }

    [Fact]
    public void WalkingIntoTheCollectibleScoresItRefillsFuelAndRemovesIt()
    {
        level.Command("wait 20");
        float before = Fuel;
        int points = level.collectible.points;
        Click("C");
        Assert.Equal("C", PlayerBlock);
        Assert.Equal(1 + points, Score);
        Assert.Equal(before + 20f - 61 * 2f / 60f, Fuel, 0.1f);
        Assert.True(level.collectible == null);
    }

    [Fact]
    public void EnteringTheFinalBlockSendsThePlayerToTheFinishAndRaisesTheCamera()
    {
        float pivot = Pivot.position.y;
        Click("B2");
        Click("U");
        Click("F");
        Vector3 finish = level.blocks["F"].GetComponent<FinalBlockDetector>().finishPoint.position;
        Assert.Equal(finish, level.player.transform.position);
        Assert.True(level.cameraOrbit.enabled);
        Assert.False(level.gameOverCanvas.activeSelf);

        level.Command("wait 1.5");
        Assert.Equal(pivot + 100f, Pivot.position.y, 0.01f);
        Assert.True(level.gameOverCanvas.activeSelf);
        Assert.Equal(100f, Fuel);

        Click("U");
        Assert.Equal(finish, level.player.transform.position);
    }

    [Fact]
    public void TheOrbitFollowsDragKeysAndScrollWithinItsLimits()
    {
        Transform camera = level.camera.transform;
        level.Command("drag 0 100");
        Assert.Equal(340f, camera.eulerAngles.x, 0.01f);
        level.Command("drag 0 -100");
        Assert.Equal(80f, camera.eulerAngles.x, 0.01f);

        float yaw = camera.eulerAngles.y;
        level.Command("key A 60");
        Assert.Equal((yaw + 260f) % 360f, camera.eulerAngles.y, 0.1f);
        float height = Pivot.position.y;
        level.Command("key W 60");
        Assert.Equal(height + 10f, Pivot.position.y, 0.01f);

        level.Command("scroll 1000");
        Assert.Equal(10f, Vector3.Distance(camera.position, Pivot.position), 0.01f);
        level.Command("scroll -1000");
        Assert.Equal(1000f, Vector3.Distance(camera.position, Pivot.position), 0.1f);
    }

    [Fact]
    public void TheOrbitIsOffWhileACharacterMovesAndOnAgainAfter()
    {
        level.Click(level.At(level.Top("B2")));
        Assert.False(level.cameraOrbit.enabled);
        level.Wait(1f);
        Assert.True(level.cameraOrbit.enabled);
    }

    [Fact]
    public void JustRiseCameraLiftsThePivotRiseHeightAboveWhereItStarted()
    {
        float start = Pivot.position.y;
        level.Command("key W 30");
        level.Command("press rise");
        Assert.InRange(Pivot.position.y, start, start + 0.1f);
        level.Command("wait 2");
        Assert.Equal(start + level.cameraTransition.riseHeight, Pivot.position.y, 0.001f);
    }

    [Fact]
    public void TheInfoScreensLoadTheirScenes()
    {
        level.Command("press aiinfo");
        Assert.Equal("Lvl3", SceneManager.GetActiveScene().name);
        level.Command("press combineinfo");
        Assert.Equal("Lvl4", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StoppingACharacterEndsItsMoveShortOfTheTarget()
    {
        level.Click(level.At(level.Top("B2")));
        level.Wait(0.05f);
        level.Command("press stop");
        Vector3 stopped = level.player.transform.position, aiStopped = level.ai.transform.position;
        level.Wait(1f);
        Assert.InRange(level.player.transform.position.x, 0f, 0.52f);
        Assert.Equal(stopped, level.player.transform.position);
        Assert.Equal(aiStopped, level.ai.transform.position);
        Assert.False(level.player.isAutoMoving);
        Assert.False(level.player.isMovementLocked);
        Assert.False(level.ai.isAutoMoving);
    }

    [Fact]
    public void RemovingTheLinesLeavesNoneAndTheNextMoveDrawsThemAgain()
    {
        Assert.NotEmpty(Object.FindObjectsOfType<LineRenderer>());
        level.Command("press lines");
        Assert.Empty(Object.FindObjectsOfType<LineRenderer>());
        level.Click(level.At(level.Top("B2")));
        Assert.NotEmpty(Object.FindObjectsOfType<LineRenderer>());
    }
}
