/*
 * Turns the text typed into codeInput into moves of a player on a tile map built from level
 * images, and plays those moves one animation at a time. RunCode normalises the text into
 * codeSplit, InterpretCode parses it into a tree of Command and Loop steps, and GenerateExecution
 * flattens that tree into executionCommands. NextStep issues one command to the PlayerController,
 * which calls NextStep back when its animation ends, so each command waits for the previous one. A
 * level is won once coins, which the player empties as it touches them, has no entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    #region Members

    /// <summary>
    /// Index into executionCommands of the command being run; RunCode sets it to -1 because
    /// NextStep increments before reading.
    /// </summary>
    private int step;
    private List<Command> executionCommands;

    /// <summary>
    /// Normalised source lines, one entry per input line, so a list index equals the editor line
    /// that errorLine and Command.line refer to.
    /// </summary>
    private List<string> codeSplit;

    /// <summary>
    /// True from a successful RunCode until the run ends or Stop is called; a second RunCode is
    /// ignored while it is set.
    /// </summary>
    private bool isRunning;

    private List<ICodeStep> codeInterpreted;
    /// <summary>
    /// Shared parse cursor: every recursive InterpretCode call advances this same field, so a loop
    /// body's lines are read once and the outer call resumes after the body's closing bracket.
    /// </summary>
    private int interpretedLine;

    public InputField codeInput;

    public PlayerController player;
    public GameObject playerPrefab;

    public RectTransform arrow;
    private int errorLine;

    public List<Texture2D> levels;
    [Space]
    public List<GameObject> tiles;
    public Transform mapParent;
    public GameObject coinPrefab;
    [Space]
    public List<CoinRotate> coins;

    private int currentLevel;
    /// <summary>
    /// Count of move and turn lines parsed in the current run; loop headers and brackets are not
    /// counted.
    /// </summary>
    private int currentLines;
    /// <summary>
    /// Running total of currentLines across completed levels, reported when the last level is
    /// finished.
    /// </summary>
    private int globalLines;
    [Space]
    [Header("UI")]
    public GameObject levelCompletePanel;
    public GameObject gameFinishedPanel;
    public Text levelCompleteText;
    public Text gameFinishedText;

    private int debugLine;

    #endregion

    #region Mono

    // Start is called before the first frame update
    void Start()
    {
        codeSplit = new List<string>();
        GenerateLevel(0);
    }

    /// <summary>
    /// Rebuilds the map from the image levels[level], one tile per green or white pixel; other
    /// colours leave a gap. Pixel (x, y) goes to local position (x - (width-1)/2, 0, y -
    /// (height-1)/2), so a 5-pixel-wide map spans -2 to 2 around mapParent.
    /// </summary>
    private void GenerateLevel(int level)
    {
        // The old player and tiles are removed only when a player exists, which is not the case on
        // the first call from Start.
        if (player != null)
        {
            Destroy(player.gameObject);

            for (int i = 0; i < mapParent.childCount; i++)
            {
                Destroy(mapParent.GetChild(i).gameObject);
            }
        }

        coins = new List<CoinRotate>();

        Texture2D map = levels[level];

        for (int x = 0; x < map.width; x++)
        {
            // Loop through the columns of the image
            int p;
            // Parity p alternates the two tile prefabs in a checkerboard; since p is flipped
            // before use, (0,0) uses tiles[1], while (0,1) and (1,0) use tiles[0].
            if (x % 2 == 0)
                p = 0;
            else
                p = 1;

            for (int y = 0; y < map.height; y++)
            {
                p ^= 1;
                Color pixelColor = map.GetPixel(x, y);
                Debug.Log("Checking color: " + pixelColor.ToString());
                // A green pixel marks the start tile: the player is spawned there facing 90
                // degrees about y, at a fixed height of -3.8.
                if (pixelColor == Color.green)
                {
                    GameObject tile = Instantiate(tiles[p], mapParent);
                    tile.transform.localPosition = new Vector3(x - (map.width - 1) / 2f, 0, y - (map.height - 1) / 2f);
                    player = Instantiate(playerPrefab, Vector3.zero, Quaternion.Euler(new Vector3(0, 90, 0))).GetComponent<PlayerController>();
                    player.transform.position = new Vector3(tile.transform.position.x, -3.8f, tile.transform.position.z);
                }
                else if (pixelColor == Color.white)
                {
                    // A white pixel marks a tile carrying a coin; the CoinRotate found under the
                    // tile is recorded in coins for the win check.
                    GameObject tile = Instantiate(tiles[p], mapParent);
                    tile.transform.localPosition = new Vector3(x - (map.width - 1) / 2f, 0, y - (map.height - 1) / 2f);
                    GameObject coin = Instantiate(coinPrefab, tile.transform);
                    coin.transform.localPosition = new Vector3(0, 0.8f, 0);
                    coins.Add(tile.GetComponentInChildren<CoinRotate>());
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    #endregion

    #region Scripts

    /// <summary>
    /// Rebuilds the current level so each run starts at the spawn with all coins, then normalises
    /// and parses the text. On success the flattened commands start playing and the editor is
    /// locked; on a parse error the arrow turns red beside errorLine and nothing runs.
    /// </summary>
    public void RunCode()
    {
        if (isRunning)
            return;

        GenerateLevel(currentLevel);

        step = -1;
        currentLines = 0;

        codeSplit = new List<string>();

        // Strips spaces, tabs and carriage returns and lowercases, so "Turn( Left );" becomes
        // "turn(left);", the exact form InterpretCode compares against.
        string[] lines = codeInput.text.Replace('\r', ' ').Replace(" ", string.Empty).Replace("\t", string.Empty).ToLower().Split('\n');

        foreach (string st in lines)
            codeSplit.Add(st);

        // The cursor starts at -1 because InterpretCode increments it before reading each line.
        interpretedLine = -1;

        codeInterpreted = InterpretCode();

        if (codeInterpreted != null)
        {
            executionCommands = GenerateExecution(codeInterpreted, 1);

            isRunning = true;

            arrow.GetComponent<Image>().color = new Color(184.0f / 255.0f, 184.0f / 255.0f, 184.0f / 255.0f);
            arrow.gameObject.SetActive(true);
            codeInput.interactable = false;

            NextStep();
        }
        else
        {
            var pos = arrow.anchoredPosition;
            pos.y = -18 - 28 * errorLine;
            arrow.anchoredPosition = pos;

            arrow.GetComponent<Image>().color = Color.red;
            arrow.gameObject.SetActive(true);
        }
    }

    public void Stop()
    {
        // Restores the normal speed set by FastForward, then rebuilds the level to discard the
        // partial run.
        Time.timeScale = 1.0f;

        GenerateLevel(currentLevel);

        isRunning = false;
        arrow.gameObject.SetActive(false);
        codeInput.interactable = true;
    }

    public void FastForward()
    {
        // Doubling the time scale doubles Time.deltaTime, which speeds up the PlayerController
        // animations until a run ends or Stop is called.
        Time.timeScale = 2.0f;
    }

    public void NextLevel()
    {
        // Adds this level's line count to the game total before resetting it; on the last level
        // the total is shown instead of loading another map.
        globalLines += currentLines;
        currentLines = 0;

        if (currentLevel >= levels.Count - 1)
        {
            gameFinishedText.text = "Ukończyłeś grę używając " + globalLines + " linii akcji";
            gameFinishedPanel.SetActive(true);
        }
        else
        {
            codeInput.text = string.Empty;
            currentLevel++;
            GenerateLevel(currentLevel);
        }
    }
    #endregion

    #region Code Interpretation

    /// <summary>
    /// Parses codeSplit from interpretedLine + 1 into a list of steps, returning null with
    /// errorLine set on any line it does not accept. A loop header recurses to parse its body, and
    /// that call returns at the first "}" line, so nesting follows brackets. Blank lines are
    /// skipped.
    /// </summary>
    public List<ICodeStep> InterpretCode()
    {
        List<ICodeStep> interpretedCode = new List<ICodeStep>();

        while (interpretedLine < codeSplit.Count - 1)
        {
            interpretedLine++;
            string line = codeSplit[interpretedLine];
            if (line == "move();")
            {
                interpretedCode.Add(new Command("move", interpretedLine));
                currentLines++;
            }
            else if (line == "turn(left);")
            {
                interpretedCode.Add(new Command("rotateleft", interpretedLine));
                currentLines++;
            }
            else if (line == "turn(right);")
            {
                interpretedCode.Add(new Command("rotateright", interpretedLine));
                currentLines++;
            }
            else if (line.Contains("loop"))
            {
                if (line.Length < 8)
                {
                    // Error, loop too short
                    errorLine = interpretedLine;
                    return null;
                }

                // The count sits between "loop(" and the last two characters: for "loop(12){",
                // length 9, this is Substring(5, 2), giving "12".
                if (!int.TryParse(line.Substring(5, line.Length - 7), out int iterations))
                {
                    // Error, not a number
                    errorLine = interpretedLine;
                    return null;
                }

                if (iterations <= 0)
                {
                    // Error, no iterations
                    errorLine = interpretedLine;
                    return null;
                }

                // The recursive call consumes the body lines; on return interpretedLine points at
                // the closing bracket.
                List<ICodeStep> innerCode = InterpretCode();

                // Because the cursor is shared, interpretedLine already points at the failing
                // inner line, so errorLine keeps that line.
                if (innerCode == null)
                {
                    // Error, returned from call
                    errorLine = interpretedLine;
                    return null;
                }

                // Counts above 20 are cut to 20, so loop(50){ repeats its body 20 times.
                interpretedCode.Add(new Loop(innerCode, Mathf.Clamp(iterations, 1, 20)));
            }
            else if (line == "}")
            {
                // End of bracket
                return interpretedCode;
            }
            else if (line == string.Empty)
            {
                // Safe to ignore
                continue;
            }
            else
            {
                // Unknown
                errorLine = interpretedLine;
                return null;
            }
        }

        return interpretedCode;
    }

    /// <summary>
    /// Logs the step tree recursively, adding indentation for each loop level.
    /// </summary>
    private void DebugInterpretation(string tabs, List<ICodeStep> steps)
    {
        for (int i = 0; i < steps.Count; i++)
        {
            if (steps[i].GetType() == typeof(Command))
                Debug.Log(tabs + " " + (steps[i] as Command).cmd + " line: " + (steps[i] as Command).line);
            else
            {
                Debug.Log(tabs + "\tLoop(" + (steps[i] as Loop).iterations);
                DebugInterpretation(tabs + "\t\t", (steps[i] as Loop).steps);
            }
        }
    }

    /// <summary>
    /// Flattens the tree into the exact sequence of commands to run, expanding each loop
    /// recursively. For loop(2){ move(); loop(3){ turn(left); } } the result has 2 × (1 + 3) = 8
    /// entries. The same Command objects repeat, each keeping its line for the arrow.
    /// </summary>
    private List<Command> GenerateExecution(List<ICodeStep> parent, int iterations)
    {
        List<Command> output = new List<Command>();

        for (int i = 0; i < iterations; i++)
        {
            for (int p = 0; p < parent.Count; p++)
            {
                if (parent[p].GetType() == typeof(Command))
                    output.Add(parent[p] as Command);
                else
                {
                    List<Command> generated = GenerateExecution((parent[p] as Loop).steps, (parent[p] as Loop).iterations);
                    foreach (Command c in generated)
                        output.Add(c);
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Runs one command per call. The win check comes first, so a coin collected on the previous
    /// move ends the level before the next command. Move and Rotate return at once and start an
    /// animation whose coroutine calls NextStep again when it finishes, which is what advances the
    /// program.
    /// </summary>
    public void NextStep()
    {
        while (true)
        {
            if (CheckWin())
            {
                Time.timeScale = 1.0f;
                isRunning = false;
                arrow.gameObject.SetActive(false);
                codeInput.interactable = true;

                levelCompleteText.text = "Ukończyłeś poziom " + (currentLevel + 1) + " z " + levels.Count + " używając " + currentLines + " linii akcji";
                levelCompletePanel.SetActive(true);

                break;
            }

            step++;
            // Running out of commands without collecting every coin ends the run without a
            // message, unlocking the editor.
            if (step >= executionCommands.Count)
            {
                Time.timeScale = 1.0f;
                isRunning = false;
                arrow.gameObject.SetActive(false);
                codeInput.interactable = true;

                break;
            }

            var pos = arrow.anchoredPosition;
            pos.y = -18 - 28 * executionCommands[step].line;
            arrow.anchoredPosition = pos;

            if (executionCommands[step].cmd == "move")
            {
                player.Move();
                break;
            }
            else if (executionCommands[step].cmd == "rotateleft")
            {
                player.Rotate(-1);
                break;
            }
            else if (executionCommands[step].cmd == "rotateright")
            {
                player.Rotate(1);
                break;
            }
        }
    }

    /// <summary>
    /// An empty coins list means the level is complete; a map with no white pixels therefore counts
    /// as won at the first step.
    /// </summary>
    private bool CheckWin()
    {
        if (coins.Count == 0)
            return true;

        return false;
    }

    public void QuitGame()
    {
        Application.Quit();
    }
    #endregion
}

/// <summary>
/// Loop step: GenerateExecution repeats the body steps iterations times.
/// </summary>
[System.Serializable]
public class Loop : ICodeStep
{
    public int iterations;
    public List<ICodeStep> steps;

    public Loop(List<ICodeStep> steps, int iterations)
    {
        this.iterations = iterations;
        this.steps = steps;
    }
}

/// <summary>
/// Leaf step: cmd is move, rotateleft or rotateright, and line is the editor line that produced it,
/// used to place the arrow.
/// </summary>
[System.Serializable]
public class Command : ICodeStep
{
    public string cmd;
    public int line;

    public Command(string cmd, int line)
    {
        this.cmd = cmd;
        this.line = line;
    }
}
