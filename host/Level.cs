// Host example, the game's part: builds a plain level from the stand-in game classes, calls the game's
// methods in the game's order, and plays the game's events and key presses that the commands name.
using System;
using System.Collections.Generic;
using System.Linq;
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.Items;
using DeathHeadHopper.Managers;
using DeathHeadHopper.UI;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Keeps the built scene's actors in static fields so the command methods and State can reach them;
/// each Load builds new ones and points these fields at them.
/// </summary>
public static class Level
{
    public static PlayerAvatar player, teammate;
    public static PhysGrabCart cart;
    public static Enemy enemy;

    /// <summary>
    /// Both are looked up again on every use, so after a new Load they follow the new player's
    /// head; State reads Controller with ?. because the head may carry no DeathHeadController.
    /// </summary>
    public static PlayerDeathHead Head => player.playerDeathHead;
    public static DeathHeadController Controller => Head.GetComponent<DeathHeadController>();

    /// <summary>Loads a new scene of the run ("Level" or "Shop") as the game does.</summary>
    public static void Load(string run)
    {
        // The run name is set first because RunIsShop, further down, reads it to decide whether
        // the shop's lists and icon maker are set up.
        SemiFunc.run = run;
        Stubs.Engine.LoadScene();
        // Only the first Load makes a StatsManager; DontDestroyOnLoad keeps it through later scene
        // loads, so each later Load finds it and makes no second one.
        if (!StatsManager.instance)
        {
            var stats = new GameObject("Stats Manager").AddComponent<StatsManager>();
            UnityEngine.Object.DontDestroyOnLoad(stats.gameObject);
        }
        var level = new GameObject("Level").transform;
        // Makes an empty object under the Level root, or under the given parent; it is parented
        // with worldPositionStays false and then its position is set, which puts it at that world
        // position.
        Transform Child(string name, Vector3 position = default, Transform parent = null)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent ?? level, false);
            t.position = position;
            return t;
        }
        T Add<T>(string name, Vector3 position = default) where T : Component => Child(name, position).gameObject.AddComponent<T>();
        var director = Add<GameDirector>("Game Director");
        Add<MenuManager>("Menu Manager");
        Add<LevelGenerator>("Level Generator");
        Add<ShopManager>("Shop Manager");
        // The view IDs set here are kept distinct: 1 for the Pun Manager, 2 for the cart, and 101
        // or 102 for the two heads.
        Add<PunManager>("Pun Manager").gameObject.AddComponent<PhotonView>().ViewID = 1;
        Add<Materials>("Materials").MaterialList.Add(new MaterialPreset { Type = Materials.Type.Rug });
        Add<AssetManager>("Asset Manager");
        Add<TrapTV>("Trap TV");
        Add<ValuableDiscover>("Valuable Discover");
        Add<RoundDirector>("Round Director").extractionPoints = 1;
        Add<TruckSafetySpawnPoint>("Truck Safety Spawn", new Vector3(0f, 1f, -8f));
        var extraction = Add<ExtractionPoint>("Extraction Point", new Vector3(10f, 0f, 10f));
        extraction.safetySpawn = Child("Safety Spawn", new Vector3(10f, 1f, 8f), extraction.transform);
        Add<Camera>("Main Camera", new Vector3(0f, 1.5f, -3f)).gameObject.tag = "MainCamera";
        Add<SpectateCamera>("Spectate Camera");
        // Builds the Game Hud > Energy > Scanlines chain; DHHUIManager finds Game Hud by name to
        // parent the ability UI.
        Child("Scanlines", parent: Child("Energy", parent: Child("Game Hud")));

        player = Player("Player", "76561190000000001", true, Vector3.zero);
        teammate = Player("Teammate", "76561190000000002", false, new Vector3(1f, 0f, -8f));
        // DHHStatsManager.SetUpgrade compares a steamID with this instance's to decide whether to
        // raise its local upgrade event, so the local avatar must be set here.
        PlayerAvatar.instance = player;
        Add<PlayerController>("Player Controller").playerAvatarScript = player;
        director.PlayerList.AddRange(new[] { player, teammate });

        cart = Add<PhysGrabCart>("Cart", new Vector3(3f, 0.5f, 0f));
        // Step counts the local head as in the cart when the head is under 1 metre from this
        // object's position.
        cart.gameObject.layer = LayerMask.NameToLayer("PhysGrabObjectCart");
        cart.gameObject.AddComponent<PhotonView>().ViewID = 2;
        cart.physGrabObject = cart.gameObject.AddComponent<PhysGrabObject>();
        cart.gameObject.AddComponent<BoxCollider>().radius = 0.5f;
        cart.cartGrabPoint = Child("Grab Point", new Vector3(3f, 0.5f, -0.8f), cart.transform);

        enemy = Add<Enemy>("Enemy", new Vector3(0f, 0.5f, 5f));
        enemy.gameObject.layer = LayerMask.NameToLayer("Enemy");
        enemy.gameObject.tag = "Enemy";
        enemy.Health = enemy.gameObject.AddComponent<EnemyHealth>();
        enemy.StateStunned = enemy.gameObject.AddComponent<EnemyStateStunned>();
        enemy.EnemyParent = enemy.gameObject.AddComponent<EnemyParent>();
        var body = enemy.gameObject.AddComponent<EnemyRigidbody>();
        body.enemy = enemy;
        body.physGrabObject = enemy.gameObject.AddComponent<PhysGrabObject>();
        body.rb = enemy.gameObject.AddComponent<Rigidbody>();
        enemy.gameObject.AddComponent<SphereCollider>().radius = 1f;

        director.gameStateLoad();
        director.gameStateStart();
        if (SemiFunc.RunIsShop())
        {
            // Both Get calls clear their list and then refill it, so items or volumes added to the
            // shop before this point are dropped, and anything the add-on adds must come after
            // them.
            ShopManager.instance.GetAllItemsFromStatsManager();
            ShopManager.instance.GetAllItemVolumesInScene();
            PunManager.instance.ShopPopulateItemVolumes();
            var icons = Add<SemiIconMaker>("Icon Maker");
            icons.iconCamera = icons.gameObject.AddComponent<Camera>();
            icons.renderTexture = new RenderTexture();
            icons.CreateIconFromRenderTexture();
        }
        // Items are set up and Generated is set before the first frame, so that frame's updates
        // see a finished level.
        LevelGenerator.Instance.ItemSetup();
        LevelGenerator.Instance.Generated = true;
        Step(1);
    }

    /// <summary>
    /// Builds an avatar and its death head as siblings under Level, with the head 0.25 above the
    /// avatar; the local player's head gets view ID 101 and the teammate's head gets 102.
    /// </summary>
    private static PlayerAvatar Player(string name, string steamID, bool isLocal, Vector3 position)
    {
        var avatar = new GameObject(name).AddComponent<PlayerAvatar>();
        avatar.transform.SetParent(GameObject.Find("Level").transform, false);
        avatar.transform.position = position;
        avatar.steamID = steamID;
        avatar.isLocal = isLocal;
        avatar.localCameraPosition = position + new Vector3(0f, 1.5f, 0f);
        avatar.spectatePoint = new GameObject("Spectate Point").transform;
        avatar.spectatePoint.SetParent(avatar.transform, false);
        avatar.tumble = avatar.gameObject.AddComponent<PlayerTumble>();
        avatar.playerAvatarVisuals = avatar.gameObject.AddComponent<PlayerAvatarVisuals>();
        var beam = new GameObject("Grab Beam");
        beam.transform.SetParent(avatar.transform, false);
        beam.AddComponent<LineRenderer>().material = new Material();
        avatar.gameObject.AddComponent<PhotonView>();
        avatar.gameObject.AddComponent<PhysGrabber>().physGrabBeam = beam.transform;

        var head = new GameObject(name + " Death Head") { layer = LayerMask.NameToLayer("PhysGrabObject") };
        head.transform.SetParent(avatar.transform.parent, false);
        head.transform.position = position + new Vector3(0f, 0.25f, 0f);
        head.AddComponent<Rigidbody>();
        head.AddComponent<SphereCollider>();
        head.AddComponent<PhotonView>().ViewID = isLocal ? 101 : 102;
        var grabObject = head.AddComponent<PhysGrabObject>();
        head.AddComponent<PhysGrabObjectImpactDetector>();
        head.AddComponent<NotValuableObject>().audioPreset = ScriptableObject.CreateInstance<PhysAudio>();
        var deathHead = head.AddComponent<PlayerDeathHead>();
        deathHead.playerAvatar = avatar;
        deathHead.physGrabObject = grabObject;
        deathHead.roomVolumeCheck = head.AddComponent<RoomVolumeCheck>();
        deathHead.eyeFlashLight = new GameObject("Eye Light").AddComponent<Light>();
        deathHead.eyeFlashLight.transform.SetParent(head.transform, false);
        deathHead.eyeMaterial = new Material();
        deathHead.headRenderer = head.AddComponent<MeshRenderer>();
        avatar.playerDeathHead = deathHead;
        return avatar;
    }

    /// <summary>Steps frames; the game's part of each frame puts a head inside the cart into it.</summary>
    public static void Step(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            if (player && cart)
            {
                var detector = Head.GetComponent<PhysGrabObjectImpactDetector>();
                detector.currentCart = Vector3.Distance(Head.transform.position, cart.transform.position) < 1f ? cart : null;
            }
            Stubs.Engine.Frame();
        }
    }

    /// <summary>Presses keys (and movement: forward, back, left, right) together for one frame, then releases them.</summary>
    public static bool Press(string[] words)
    {
        var keys = new List<InputKey>();
        var moves = new List<string>();
        foreach (string word in words)
            if (Enum.TryParse(word, false, out InputKey key)) keys.Add(key); else moves.Add(word);
        if (moves.Any(m => !new[] { "forward", "back", "left", "right" }.Contains(m)))
            return false;
        // Forward wins over back, and right over left, when both are given; so "forward back"
        // moves forward at 1.
        SemiFunc.movementY = moves.Contains("forward") ? 1f : moves.Contains("back") ? -1f : 0f;
        SemiFunc.movementX = moves.Contains("right") ? 1f : moves.Contains("left") ? -1f : 0f;
        // The keys count as down and held in the first frame and as up in the second, so one press
        // spans two frames.
        SemiFunc.down.UnionWith(keys);
        SemiFunc.held.UnionWith(keys);
        Step(1);
        SemiFunc.down.Clear();
        SemiFunc.held.Clear();
        SemiFunc.up.UnionWith(keys);
        Step(1);
        SemiFunc.up.Clear();
        SemiFunc.movementX = SemiFunc.movementY = 0f;
        return true;
    }

    /// <summary>Plays one of the game's events; false for an unknown one.</summary>
    public static bool Event(string name, string argument)
    {
        PlayerAvatar who = argument == "teammate" ? teammate : player;
        PlayerDeathHead head = who.playerDeathHead;
        switch (name)
        {
            case "die":
                who.isDisabled = head.triggered = true;
                head.physGrabObject.Teleport(who.transform.position + Vector3.up, Quaternion.identity);
                // Only the local player's death moves the spectate camera to the head; StateNormal
                // runs before the state is set to Head.
                if (who != player) break;
                SpectateCamera.instance.player = player;
                SpectateCamera.instance.StateNormal();
                SpectateCamera.instance.currentState = SpectateCamera.State.Head;
                break;
            case "revive":
                GameDirector.instance.Revive();
                player.isDisabled = false;
                Head.triggered = false;
                SpectateCamera.instance.player = null;
                SpectateCamera.instance.currentState = SpectateCamera.State.Normal;
                break;
            case "shop":
            case "level":
                // Returns without the Step at the end, since Load has already stepped one frame.
                Load(name == "shop" ? "Shop" : "Level");
                return true;
            case "extract":
                RoundDirector.instance.extractionPointsCompleted = RoundDirector.instance.extractionPoints;
                RoundDirector.instance.allExtractionPointsCompleted = true;
                break;
            case "truck":
                head.physGrabObject.Teleport(TruckSafetySpawnPoint.instance.transform.position, Quaternion.identity);
                head.roomVolumeCheck.inTruck = true;
                break;
            case "cart":
                // With a number, the cart is marked as grabbed for one frame while it moves that
                // many metres along x. Without a number, the head is placed 0.75 above the cart,
                // which the next Step counts as inside.
                if (float.TryParse(argument, out float metres))
                {
                    cart.physGrabObject.grabbed = true;
                    cart.transform.position += new Vector3(metres, 0f, 0f);
                    Step(1);
                    cart.physGrabObject.grabbed = false;
                }
                else Head.physGrabObject.Teleport(cart.transform.position + new Vector3(0f, 0.75f, 0f), Quaternion.identity);
                break;
            case "grab":
                Head.physGrabObject.grabbed = true;
                // The teammate's grabber becomes the one holding the local head; release clears
                // every grabber.
                Head.physGrabObject.playerGrabbing.Add(teammate.GetComponent<PhysGrabber>());
                break;
            case "release":
                Head.physGrabObject.grabbed = false;
                Head.physGrabObject.playerGrabbing.Clear();
                break;
            case "upgrade":
                // Takes the first shop item whose prefab has a DHHItemUpgrade with headCharge
                // matching "charge"; any other argument, or none, picks a power upgrade. With no
                // match the method returns false, and Program's fallback to Press then fails on
                // the word "upgrade".
                var item = DHHAssetManager.shopItems.Values.Select(i => i.prefab.GetComponent<DHHItemUpgrade>())
                    .FirstOrDefault(u => u && u.headCharge == (argument == "charge"));
                if (!item) return false;
                UnityEngine.Object.Instantiate(item).Upgrade(player);
                break;
            case "charger":
                // From then on, the charger's DHHItemHeadCharger moves battery life into the local
                // head's energy each frame, until the battery is empty or the energy reaches
                // EnergyMax.
                UnityEngine.Object.Instantiate(DHHAssetManager.shopItems["Item Head Charger"].prefab);
                break;
            case "room":
                // A missing or non-numeric argument gives a room of 1 player, and leave sets 0.
                PhotonNetwork.SetRoom(int.TryParse(argument, out int players) ? players : 1);
                break;
            case "leave":
                PhotonNetwork.SetRoom(0);
                break;
            default:
                return false;
        }
        // Each of the other events steps one frame, so its effects have run before Program prints
        // State.
        Step(1);
        return true;
    }

    /// <summary>One line of the local head's state.</summary>
    public static string State()
    {
        if (!player) return "no level";
        var c = Controller;
        var slot = UnityEngine.Object.FindObjectsOfType<AbilitySpot>().FirstOrDefault(s => s.abilitySpotIndex == 0);
        string slot1 = slot?.CurrentAbility == null ? "empty" : $"{slot.CurrentAbility.name} {slot.level.text} cost {slot.energyCost.text}";
        return $"head {Head.transform.position} velocity {c?.rb.velocity} energy {c?.abilityEnergyHandler?.Energy:0.#} " +
            $"anchored {c?.anchorHandler?.isAnchored} charge {c?.chargeHandler?.State} slot 1 {slot1} discovered {ValuableDiscover.instance?.created} " +
            $"shop items {ShopManager.instance?.potentialItems.Count(DHHAssetManager.shopItems.ContainsValue)}";
    }
}
