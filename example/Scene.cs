/*
 * Builds the scene the game runs in: a tagged camera, a GameManager given level textures from the
 * PNG files in the Levels folder beside the program, inactive prefabs for two tiles, a coin and
 * the player, a map parent, and the code, arrow and panel objects the manager drives. Engine.Reset
 * comes first, so each rebuild, such as one per test, starts from an empty scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Resets the stand-in's scene and builds what the Unity scene would hold.
    /// </summary>
    public static GameManager Build()
    {
        Engine.Reset();
        // Tagged MainCamera so that Camera.main finds it; 5 is the starting zoom that the host
        // prints.
        new GameObject("Main Camera", typeof(Camera), typeof(CameraZoom)) { tag = "MainCamera" }.GetComponent<Camera>().orthographicSize = 5;

        var manager = new GameObject("Game Manager") { tag = "GameController" }.AddComponent<GameManager>();
        // Levels are played in file-name order, and each 1x1 texture is resized by LoadImage to
        // its PNG's size.
        manager.levels = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Levels"), "*.png").OrderBy(f => f).Select(f =>
        {
            var level = new Texture2D(1, 1);
            level.LoadImage(File.ReadAllBytes(f));
            return level;
        }).ToList();

        // The prefabs are kept under an inactive holder, so only their copies run.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        manager.tiles = new List<GameObject> { Prefab(prefabs, "Tile A", 1), Prefab(prefabs, "Tile B", 1) };
        manager.coinPrefab = Prefab(prefabs, "Coin", 0.5f, typeof(CoinRotate));
        manager.coinPrefab.tag = "Coin";
        manager.coinPrefab.GetComponent<BoxCollider>().isTrigger = true;
        manager.playerPrefab = Prefab(prefabs, "Player", 0.5f, typeof(PlayerController));

        // The tile tops sit just under the player's y = -3.8, and the coins within its reach.
        manager.mapParent = new GameObject("Map").transform;
        manager.mapParent.position = new Vector3(0, -4.31f, 0);

        manager.codeInput = new GameObject("Code", typeof(InputField)).GetComponent<InputField>();
        manager.arrow = new GameObject("Arrow", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
        manager.arrow.gameObject.SetActive(false);
        // Both panels start hidden, and their Text components reach the manager through the out
        // fields.
        manager.levelCompletePanel = Panel("Level Complete", out manager.levelCompleteText);
        manager.gameFinishedPanel = Panel("Game Finished", out manager.gameFinishedText);
        return manager;
    }

    /// <summary>
    /// Every prefab gets a BoxCollider shaped as a cube of edge size, added after the listed
    /// components.
    /// </summary>
    static GameObject Prefab(GameObject holder, string name, float size, params Type[] components)
    {
        var prefab = new GameObject(name, components.Append(typeof(BoxCollider)).ToArray());
        prefab.GetComponent<BoxCollider>().size = new Vector3(size, size, size);
        prefab.transform.parent = holder.transform;
        return prefab;
    }

    static GameObject Panel(string name, out Text text)
    {
        var panel = new GameObject(name, typeof(Text));
        text = panel.GetComponent<Text>();
        panel.SetActive(false);
        return panel;
    }
}
