/*
 * Shows an on-screen "current/max Players" label for the Photon room the game is in. On load it
 * reads a player limit from a config file, then schedules a one-second-delayed build of an overlay
 * canvas holding the label. Update polls the room state every frame. It rewrites the label only
 * when the player count changes or the room is left, using lastPlayerCount as the shared record of
 * what the label last showed.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using System.IO;
using System.Linq;
using ExternalPaths = BepInEx.Paths;

[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
public class PlayerCounterMod : BaseUnityPlugin
{
    private Text counterText;
    private Canvas canvas;
    private bool wasInRoom = false;
    /// <summary>
    /// -1 means "not in a room": no real count is negative, so the first in-room frame always
    /// refreshes the label.
    /// </summary>
    private int lastPlayerCount = -1;
    private float lastLogTime = 0f;
    private const float logInterval = 5f;
    /// <summary>
    /// Replaced by LoadMaxPlayersFromConfig when the config holds a parsable value; used only as
    /// the label's denominator.
    /// </summary>
    private int maxPlayers = 6; // Default value

    private void Awake()
    {
        Logger.LogInfo("PlayerCounterMod loaded!");
        LoadMaxPlayersFromConfig();
        // Invoke runs CreatePlayerCounterUI once, one second after Awake.
        Invoke(nameof(CreatePlayerCounterUI), 1f);
    }

    private void LoadMaxPlayersFromConfig()
    {
        string configPath = Path.Combine(ExternalPaths.ConfigPath, "modmaker.MorePlayers.cfg");
        if (File.Exists(configPath))
        {
            Logger.LogInfo("Found modmaker.MorePlayers.cfg, loading MaxPlayers...");
            try
            {
                string[] lines = File.ReadAllLines(configPath);
                // Only the first line whose trimmed text starts with "MaxPlayers" is used; later
                // matches are ignored.
                var maxPlayersLine = lines.FirstOrDefault(line => line.Trim().StartsWith("MaxPlayers"));
                if (maxPlayersLine != null)
                {
                    // For example, "MaxPlayers = 10" splits into "MaxPlayers " and " 10", and the
                    // trimmed second part parses to 10. A value like "10 ; note" fails to parse,
                    // so the default is kept.
                    string[] parts = maxPlayersLine.Split('=');
                    if (parts.Length > 1 && int.TryParse(parts[1].Trim(), out int parsedValue))
                    {
                        maxPlayers = parsedValue;
                        Logger.LogInfo($"MaxPlayers set to {maxPlayers} from config.");
                    }
                    else
                    {
                        Logger.LogWarning("Failed to parse MaxPlayers from config. Using default value.");
                    }
                }
                else
                {
                    Logger.LogWarning("MaxPlayers setting not found in config. Using default value.");
                }
            }
            catch (System.Exception e)
            {
                // Any exception while reading leaves maxPlayers at its default.
                Logger.LogError($"Error reading modmaker.MorePlayers.cfg: {e.Message}");
            }
        }
        else
        {
            Logger.LogInfo("modmaker.MorePlayers.cfg not found. Using default MaxPlayers value.");
        }
    }

    private void CreatePlayerCounterUI()
    {
        Logger.LogInfo("Creating PlayerCounter UI...");

        GameObject canvasObj = new GameObject("PlayerCounterCanvas");
        canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order draws this overlay above screen-space canvases that have a lower
        // order.
        canvas.sortingOrder = 9999;
        canvasObj.AddComponent<GraphicRaycaster>();
        // Keeps the canvas and its child label alive across scene loads.
        DontDestroyOnLoad(canvasObj);

        Logger.LogInfo("Canvas created.");

        GameObject textObj = new GameObject("PlayerCounter");
        textObj.transform.SetParent(canvasObj.transform);

        counterText = textObj.AddComponent<Text>();
        counterText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        counterText.color = new Color(1f, 0.5f, 0f, 0.8f);
        counterText.fontSize = 14;
        counterText.alignment = TextAnchor.UpperLeft;
        counterText.text = "Not in a lobby";

        Outline outline = textObj.AddComponent<Outline>();
        outline.effectColor = new Color(0, 0, 0, 0.5f);
        outline.effectDistance = new Vector2(1, -1);

        RectTransform rectTransform = counterText.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(100, 20);
        rectTransform.anchorMin = new Vector2(0, 1);
        rectTransform.anchorMax = new Vector2(0, 1);
        rectTransform.pivot = new Vector2(0, 1);
        // With anchors and pivot at the top-left, this places the 100x20 label 10 px right of and
        // 10 px below the screen's top-left corner.
        rectTransform.anchoredPosition = new Vector2(10, -10);

        Logger.LogInfo("PlayerCounter UI setup complete.");
    }

    private void Update()
    {
        bool isInRoom = PhotonNetwork.InRoom;
        // Logs only on transitions into or out of a room, not every frame.
        if (isInRoom != wasInRoom)
        {
            Logger.LogInfo(isInRoom ? "Joined a Photon room." : "Left the Photon room.");
            wasInRoom = isInRoom;
        }

        if (isInRoom)
        {
            int currentPlayerCount = PhotonNetwork.PlayerList.Length;
            if (currentPlayerCount != lastPlayerCount)
            {
                // For example, 3 players with the default limit gives "3/6 Players".
                counterText.text = $"{currentPlayerCount}/{maxPlayers} Players";
                Logger.LogInfo($"Players in room: {currentPlayerCount}/{maxPlayers}");
                lastPlayerCount = currentPlayerCount;
            }
        }
        else
        {
            // Resets the label only on the first frame after leaving, since the count is set back
            // to -1. At startup it is already -1, so nothing is written.
            if (lastPlayerCount != -1)
            {
                counterText.text = "Not in a lobby";
                Logger.LogInfo("Not in a lobby.");
                lastPlayerCount = -1;
            }
        }
    }
}
