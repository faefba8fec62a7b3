// The console host: it plays Unity's part, running the frames, turning typed lines into clicks and
// typing, and printing what the screen would show whenever it changes.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// Scene.Build wires the whole game; game is the only handle the host keeps, and every command and
// the screen dump go through its fields.
GameManager game = Scene.Build();
// The reader thread fills this queue and the frame loop drains it, so a concurrent queue keeps the
// two threads from racing on it.
var typed = new ConcurrentQueue<string>();
bool inputEnded = false, quit = false;
Application.quitting += () => quit = true;
// Console.ReadLine blocks, so reading runs on its own thread while frames keep going; as a
// background thread it doesn't keep the process alive once the loop ends.
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        typed.Enqueue(line);
    inputEnded = true;
}) { IsBackground = true }.Start();

string shown = null;
while (!quit)
{
    // At most one typed line is handled per frame, so a pasted block of code is taken in over
    // several frames.
    if (typed.TryDequeue(out string line))
        Handle(line);
    Engine.Frame(1 / 60f);
    string screen = Screen();
    if (screen != shown)
        Console.WriteLine(shown = screen);
    // Piped input ends the program only after every line is handled and no run is in progress,
    // since codeInput is non-interactable during a run.
    if (inputEnded && typed.IsEmpty && game.codeInput.interactable)
        Application.Quit();
    Thread.Sleep(16);
}

void Handle(string line)
{
    switch (line.Trim())
    {
        case "run": game.RunCode(); break;
        case "stop": game.Stop(); break;
        case "fast": game.FastForward(); break;
        case "quit": game.QuitGame(); break;
        // The axis lasts a single frame, because Engine.Frame clears all axes at its end.
        case "zoom in": Input.SetAxis("Mouse ScrollWheel", 0.1f); break;
        case "zoom out": Input.SetAxis("Mouse ScrollWheel", -0.1f); break;
        case "clear": game.codeInput.text = string.Empty; break;
        case "next":
            // The level-complete panel's button.
            if (game.levelCompletePanel.activeSelf)
            {
                game.levelCompletePanel.SetActive(false);
                game.NextLevel();
            }
            break;
        default:
            if (game.codeInput.interactable)
                game.codeInput.text += (game.codeInput.text == string.Empty ? string.Empty : "\n") + line;
            break;
    }
}

string Screen()
{
    var tiles = Enumerable.Range(0, game.mapParent.childCount).Select(game.mapParent.GetChild).ToList();
    Transform player = game.player.transform;
    bool At(Transform t, float x, float z) => Math.Abs(t.position.x - x) < 0.5f && Math.Abs(t.position.z - z) < 0.5f;

    // The map from above, a row per z, highest first.
    var screen = new StringBuilder("\n");
    for (float z = tiles.Max(t => t.position.z); z > tiles.Min(t => t.position.z) - 0.5f; z--, screen.AppendLine())
        for (float x = tiles.Min(t => t.position.x); x < tiles.Max(t => t.position.x) + 0.5f; x++)
        {
            Transform tile = tiles.Find(t => At(t, x, z));
            // An arrow stands for the player: eulerAngles.y of 270 rounds to 3 and gives '<', and
            // a reading near 360 rounds to 4, which % 4 folds back to '^'.
            screen.Append(At(player, x, z) ? "^>v<"[(int)Math.Round(player.eulerAngles.y / 90) % 4] : tile == null ? '.' : tile.GetComponentInChildren<CoinRotate>() != null ? 'o' : '#');
        }

    screen.AppendLine("code:");
    int arrowLine = game.arrow.gameObject.activeSelf ? (int)Math.Round((-18 - game.arrow.anchoredPosition.y) / 28) : -1;
    string[] code = game.codeInput.text.Split('\n');
    for (int i = 0; i < code.Length; i++)
        screen.AppendLine((i != arrowLine ? "      " : game.arrow.GetComponent<Image>().color == Color.red ? "red > " : "grey> ") + code[i]);
    if (!game.codeInput.interactable)
        screen.AppendLine("(running: the code can't be edited)");
    foreach (GameObject panel in new[] { game.levelCompletePanel, game.gameFinishedPanel }.Where(p => p.activeSelf))
        screen.AppendLine("[ " + panel.GetComponent<Text>().text + " ]");
    return screen.Append("zoom: " + Camera.main.orthographicSize.ToString("0.##")).ToString();
}
