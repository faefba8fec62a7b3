/*
 * Drives the GameManager as the console host does: a test sets the code text, calls RunCode, Stop,
 * FastForward or NextLevel, steps Engine.Frame until a condition holds, then checks the map,
 * coins, facing, arrow and panels. xunit makes a new GameTests per test, so the field initializer
 * rebuilds the static scene each time. The constructor then runs one frame so the first level is
 * on the map before any test looks.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in's scene is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the scene that the console host builds, with the shipped levels, frame by frame.
public class GameTests
{
    const float Frame = 1 / 60f;
    readonly GameManager game = Scene.Build();

    public GameTests() => Engine.Frame(Frame);

    int Frames(Func<bool> until)
    {
        int frames = 0;
        // The 5000-frame cap ends the loop when the condition never holds; the count returned is
        // what the timing tests compare, and Frames(() => false) always runs the full 5000.
        for (; !until() && frames < 5000; frames++)
            Engine.Frame(Frame);
        return frames;
    }

    void Play(string code)
    {
        game.codeInput.text = code;
        game.RunCode();
        // RunCode makes codeInput non-interactable, and it turns interactable again when the run
        // ends or stops on an error.
        Frames(() => game.codeInput.interactable);
    }

    float PlayerX => game.player.transform.position.x;
    float Facing => game.player.transform.eulerAngles.y;
    Color ArrowColour => game.arrow.GetComponent<Image>().color;

    [Fact]
    public void LevelIsBuiltFromTheImage()
    {
        var tiles = Enumerable.Range(0, game.mapParent.childCount).Select(game.mapParent.GetChild).ToList();
        Assert.Equal(new[] { "Tile B", "Tile A", "Tile B", "Tile A" }, tiles.Select(t => t.gameObject.name));
        Assert.Equal(new[] { false, true, true, true }, tiles.Select(t => t.GetComponentInChildren<CoinRotate>() != null));
        Assert.Equal(3, game.coins.Count);
        Assert.Equal(tiles[0].position.x, PlayerX);
        Assert.Equal(90, Facing);
    }

    [Fact]
    public void RunWalksTheLinesAndTheLastCoinCompletesTheLevel()
    {
        game.codeInput.text = "move();\n\n  Move ( );\nMOVE();";
        game.RunCode();
        Assert.False(game.codeInput.interactable);
        Assert.Equal(-18, game.arrow.anchoredPosition.y);
        Assert.NotEqual(Color.red, ArrowColour);

        // -74 is -18 - 2 * 28, the third text line, so the arrow passes the blank second line
        // without spending a step on it.
        Assert.InRange(Frames(() => game.arrow.anchoredPosition.y == -74), 40, 50);
        Assert.Equal(2, game.coins.Count);
        Frames(() => game.codeInput.interactable);
        Assert.True(game.levelCompletePanel.activeSelf);
        Assert.Equal("Ukończyłeś poziom 1 z 2 używając 3 linii akcji", game.levelCompleteText.text);
    }

    [Fact]
    public void WinEndsTheRunBeforeTheRemainingCommands()
    {
        Play("loop(3){\nmove();\n}\nturn(left);");
        Assert.True(game.levelCompletePanel.activeSelf);
        Assert.Equal(90, Facing);
    }

    [Fact]
    public void UnknownLineTurnsTheArrowRedAndNothingRuns()
    {
        Play("move();\njump();");
        Assert.Equal(-46, game.arrow.anchoredPosition.y);
        Assert.Equal(Color.red, ArrowColour);
        Assert.Equal(3, game.coins.Count);
    }

    [Theory]
    [InlineData("loop(){")]
    [InlineData("loop(x){")]
    [InlineData("loop(0){")]
    [InlineData("loop(2){\njump();")]
    public void LoopErrorsMarkTheirLine(string faulty)
    {
        Play("move();\n" + faulty);
        Assert.Equal(Color.red, ArrowColour);
        Assert.Equal(-18 - 28 * faulty.Split('\n').Length, game.arrow.anchoredPosition.y);
    }

    [Fact]
    public void StrayClosingBraceEndsTheProgram()
    {
        Play("move();\n}\nmove();\nmove();");
        // Only the move before the brace runs, so one of the three coins is taken.
        Assert.Equal(2, game.coins.Count);
    }

    [Fact]
    public void LoopsAreFlattenedWithNestingAndCountsCappedAt20()
    {
        // 3 x (20 left, 1 right) is 57 left turns, one quarter left; uncapped it would be 60.
        Play("loop(3){\nloop(21){\nturn(left);\n}\nturn(right);\n}");
        // Turning left takes 90 off the facing, so 57 left turns from 90 end like one, at 0.
        Assert.Equal(0, Facing);
    }

    [Fact]
    public void OutOfCommandsStopsTheRunAndKeepsTheLevel()
    {
        Play("move();");
        Assert.False(game.arrow.gameObject.activeSelf);
        Assert.Equal(2, game.coins.Count);
    }

    [Fact]
    public void MoveWithNoTileAheadHopsInPlaceAndTurnsGoBothWays()
    {
        float start = PlayerX;
        Play("turn(left);\nmove();");
        Assert.Equal(0, Facing);
        Assert.Equal(start, PlayerX, 3);
        Play("turn(right);");
        Assert.Equal(180, Facing);
    }

    [Fact]
    public void StopRebuildsTheLevelMidway()
    {
        float start = PlayerX;
        game.codeInput.text = "move();\nmove();";
        game.RunCode();
        game.FastForward();
        Frames(() => game.coins.Count == 2);
        game.Stop();
        // Running the full 5000 frames leaves time for anything the stop started to finish before
        // the checks.
        Frames(() => false);
        Assert.Equal(3, game.coins.Count);
        Assert.Equal(start, PlayerX);
        Assert.Equal(1, Time.timeScale);
        Assert.False(game.arrow.gameObject.activeSelf);
        Assert.True(game.codeInput.interactable);
    }

    [Fact]
    public void FastForwardHalvesAStepButNotTheCoinSpin()
    {
        game.codeInput.text = "move();\nmove();";
        game.RunCode();
        int normal = Frames(() => game.arrow.anchoredPosition.y == -46);
        game.FastForward();
        Transform coin = game.coins.Last().transform;
        float spin = coin.eulerAngles.y;
        int fast = Frames(() => game.codeInput.interactable);
        // normal counts the first step and fast covers the second at double speed, so fast is
        // about half, allowing a frame either way for rounding.
        Assert.InRange(fast, normal / 2 - 1, normal / 2 + 1);
        // The coin turns 180 degrees per real second at either speed: over 20 frames of 1/60 s it
        // gains 60 degrees, read back in 0-360.
        Assert.Equal((spin + 180 * fast * Frame) % 360, coin.eulerAngles.y, 2);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void NextLevelThenTheLastWinFinishesTheGame()
    {
        Play("loop(3){\nmove();\n}");
        game.levelCompletePanel.SetActive(false);
        game.NextLevel();
        Assert.Equal(string.Empty, game.codeInput.text);
        Play("loop(3){\nmove();\n}\nturn(left);\nloop(2){\nmove();\n}");
        game.NextLevel();
        Assert.True(game.gameFinishedPanel.activeSelf);
        Assert.Equal("Ukończyłeś grę używając 4 linii akcji", game.gameFinishedText.text);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        game.QuitGame();
        // Application.quitting is static, so the handler is removed to keep it from outliving this
        // test.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void ZoomStaysBetweenItsLimits()
    {
        Input.SetAxis("Mouse ScrollWheel", 0.1f);
        Engine.Frame(Frame);
        // One 0.1 notch takes the size from 5 to 4.7, 0.3 per notch.
        Assert.Equal(4.7f, Camera.main.orthographicSize);
        for (int i = 0; i < 20; i++)
        {
            Input.SetAxis("Mouse ScrollWheel", -0.1f);
            Engine.Frame(Frame);
        }
        // Twenty notches out from 4.7 would reach 10.7, but the size stops at 10.
        Assert.Equal(10, Camera.main.orthographicSize);
    }
}
