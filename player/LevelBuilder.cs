// The builder of a mission level. A level scene held the board of cells, the spawners, the units
// standing on the board, the cameras, the HUD and the scene's managers; here they are made from the
// level's export (Resources Export/<scene>, read by the game's own LevelData). Each unit the level
// spawns gets a blank prefab in Resources (Units/...), as Resources.Load gives it to the spawners.
// Game types are named, as in SceneBuilder: a type the build lacks is skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds a playable mission scene in code at run time, reaching every game type by name through
/// reflection on the Game assembly. Build is the single entry point: it loads the level data and
/// the mission record, then creates the UI root, the board's cells, the camera rig, the managers,
/// the HUD, the spawners, the placed units and, for the tutorial mission only, the tutorial,
/// collecting top-level components as it goes. Only after all of them exist does it hand each root
/// to SceneBuilder.Wire, then close the HUD's windows and template objects, so each of them is
/// still active while it is wired. Cells are found by a long key packed from their i and j, which
/// spawners, placed units and the tutorial all use to reach board cells. Unit prefabs loaded from
/// Resources are given their components in memory once, and one stats panel is shared by every
/// unit's HUD.
/// </summary>
public static class LevelBuilder
{
    /// <summary>
    /// Width and depth of one cell in world units; CellPosition places cell (i, j) at the centre of
    /// its square, and the cell colliders and the camera rig are sized from it.
    /// </summary>
    private const float CELL_SIZE = 2f;
    /// <summary>
    /// Number of target icons made under GameUI by Buttons.
    /// </summary>
    private const int HAND_SIZE = 6;
    /// <summary>
    /// Number of equip slots built in the unit controls; the tutorial reads slots 0 and 1, so it
    /// relies on there being at least two.
    /// </summary>
    private const int EQUIP_SLOTS = 2;
    /// <summary>
    /// Number of sector sprites, and of full-sector sprites, made for the quick-time UI.
    /// </summary>
    private const int QTE_SECTORS = 4;
    /// <summary>
    /// Resources folder of the player's unit prefabs, joined with each PlayerUnits name to form a
    /// path.
    /// </summary>
    private const string PLAYER_UNITS_PATH = "Units/Player/";
    /// <summary>
    /// Only a mission with this id gets a tutorial, and every tutorial step made by Step is given
    /// it as its last mission id.
    /// </summary>
    private const int TUTORIAL_MISSION_ID = 1;

    /// <summary>
    /// Each name is both the new GameObject's name and the game type added to it; when the type is
    /// missing the object is still made, but no component is added and nothing joins the roots.
    /// </summary>
    private static readonly string[] Managers =
    {
        "InputManager", "SoundManager", "EffectsManager", "SpawnObjectManager", "WeaponManager", "XRayManager",
        "MaterialManager", "LightProbesEffectsManager", "AIHasteManager", "QuickTimeEventManager"
    };

    /// <summary>
    /// GameUI fields holding GameObjects that Build deactivates after wiring; a name with no field
    /// or a null value is skipped.
    /// </summary>
    private static readonly string[] ClosedWindows =
    {
        "menuDialog", "settingsMenu", "victoryDialog", "defeatDialog", "useReviveRuneDialog", "endTurnConfirmDialog",
        "equipConfirmDialog", "dropCardsConfirmDialog", "dropCardsHintDialog", "reloadHintDialog", "equipHintDialog",
        "waitingOpponentAndTimerDialog", "timerPanel", "bigCardContainer", "bigCardMask", "smallMoveHint", "skullsPanel"
    };

    // The HUD's buttons: the window they are in (a field of GameUI, none for the HUD itself), their name
    // (a field of GameUI when it has one) and the handler of GameUI they send their tap to. The big
    // card has the buttons of its uses.
    private static readonly string[,] HudButtons =
    {
        { "bigCardContainer", "moveButton", "OnMoveClick" },
        { "bigCardContainer", "useButton", "OnUseClick" },
        { "bigCardContainer", "equipButton", "OnEquipClick" },
        { "bigCardContainer", "reloadButton", "OnReloadClick" },
        { null, "cancelButton", "OnCancelLogicClick" },
        { null, "currentUseCardCancel", "OnCancelLogicClick" },
        { "endTurn", "endTurnButton", "OnEndTurnClick" },
        { "unitControls", "dropCardsButton", "OnDropCardsClick" },
        { "gameSpeedButton", "gameSpeedUpButton", "ChangeSpeed" },
        { null, "menuButton", "OnMenuClick" },
        { null, "rotateButton", "OnRotateClick" },
        { null, "objectivesButton", "OnObjectivesClick" },
        { null, "rewardButton", "OnArenaStopClick" },
        { "endTurnConfirmDialog", "endTurnConfirmButton", "OnEndTurnConfirmClick" },
        { "endTurnConfirmDialog", "endTurnCancelButton", "OnEndTurnCancelClick" },
        { "endTurnConfirmDialog", "dontShowAgainButton", "OnDontShowEndTurnDialogClick" },
        { "equipConfirmDialog", "equipConfirmButton", "OnEquipConfirmClick" },
        { "equipConfirmDialog", "equipCancelButton", "OnEquipCancelClick" },
        { "dropCardsConfirmDialog", "dropCardsConfirmButton", "OnDropCardsClick" },
        { "dropCardsConfirmDialog", "dropCardsCancelButton", "OnCancelLogicClick" },
        { "menuDialog", "ButtonResume", "OnResumeClick" },
        { "menuDialog", "ButtonLobby", "OnExitClick" },
        { "menuDialog", "ButtonRestart", "OnRestartClick" },
        { "menuDialog", "ButtonObjectives", "OnObjectivesClick" },
        { "menuDialog", "ButtonSettings", "OnSettingsClick" },
        { "defeatDialog", "reviveButton", "OnReviveClick" },
        { "useReviveRuneDialog", "reviveConfirmButton", "OnReviveButtonClick" },
        { "defeatDialog", "restartButton", "OnRestartClick" },
        { "defeatDialog", "abandonButton", "OnExitClick" },
        { "victoryDialog", "OkButton", "OnExitClick" },
        { "victoryDialog", "RestartButton", "OnRestartClick" },
    };

    // The prefabs a scene's component copies (GameUI's popups and hand card, the tutorial's hint):
    // they are kept closed, only their copies show
    private static readonly string[] Prefabs =
    {
        "messageBox", "progressDialog", "popupMessage", "popupRewardMessage", "popupRageFx", "popupOverwatchFx",
        "popupYourTurnFx", "popupEnemyTurnFx", "popupVictoryFx", "popupDefeatFx", "smallCardContainerPrefab",
        "hintWindowPrefab", "highlightPrefab"
    };

    /// <summary>
    /// Fallback sound config, used only when Resources has no SoundConfig asset; its ambient
    /// element matches the "ambient" sound id that SetSounds gives the ambient track.
    /// </summary>
    private const string SOUNDS = "<sound><ambient path=\"Sounds/ambient\"/><weapons_equip path=\"Sounds/weapons_equip\"/>" +
                                  "<weapons_reload path=\"Sounds/weapons_reload\"/></sound>";

    /// <summary>
    /// Seven names; every player spawner lists all seven, whatever the level.
    /// </summary>
    private static readonly string[] PlayerUnits = { "Hero", "MATE_1", "MATE_2", "MATE_3", "MATE_4", "MATE_5", "MATE_6" };

    /// <summary>
    /// Loaded when the class is first used; every type name in this file is looked up here, and
    /// Assembly.GetType with only a name returns null for an unknown type instead of throwing.
    /// </summary>
    private static readonly Assembly Game = Assembly.Load("Game");
    /// <summary>
    /// Cached stats panel, created on the first UnitStatsPanel call and handed to every unit
    /// composed afterwards.
    /// </summary>
    private static Component _statsPanel;

    /// <summary>
    /// Builds the whole level for a scene name, in an order later steps depend on: the HUD buttons
    /// exist before the revive dialog is filled, spawners exist before the tutorial searches for a
    /// player spawner, and wiring runs only once every root is made.
    /// </summary>
    public static void Build(string scene)
    {
        // Runs first so the game's data, including the missions FindMission iterates, is loaded
        // before anything reads it; it does nothing if the type or a public static parameterless
        // method of that name is absent.
        CallStatic("GameDataManager", "CheckDataIsLoaded");
        // Null when the export or the LevelData type is missing; the build then continues with a
        // board of 0 by 0 cells, no spawners and no placed units.
        object level = LoadLevel(scene);

        // Top-level components to wire; entries may be null, which is why the searches and the
        // wiring loop check for null.
        List<Component> roots = new List<Component>();

        Transform uiRoot = CreateUiRoot();
        Dictionary<long, Component> cells = CreateCells(level);
        // Board size in cells, 0 without a level, passed to the cell map and to the camera rig.
        int cellNumI = level != null ? (int)Get(Get(level, "map"), "cellNumI") : 0;
        int cellNumJ = level != null ? (int)Get(Get(level, "map"), "cellNumJ") : 0;

        Component cellMap = Add(new GameObject("CellMap"), "CellMap");
        Set(cellMap, "cellSize", CELL_SIZE);
        Set(cellMap, "cellNumX", cellNumI);
        Set(cellMap, "cellNumZ", cellNumJ);

        // GameLogic and MissionParams share one object, and both are wired as separate roots.
        GameObject owner = new GameObject("GameLogic");
        Component gameLogic = Add(owner, "GameLogic");
        Component missionParams = Add(owner, "MissionParams");
        SetMissionParams(missionParams, scene);
        roots.Add(gameLogic);
        roots.Add(missionParams);

        // The camera rig's CameraMovement component is the root through which the camera side is
        // wired.
        roots.Add(CreateCameras(cellNumI, cellNumJ));

        foreach (string manager in Managers)
        {
            Component component = Add(new GameObject(manager), manager);
            if (component != null)
            {
                roots.Add(component);
            }
        }
        // Managers are matched by runtime type name, so a missing manager gives null here, which
        // SetSounds and CreateQuickTimeEventUi treat as nothing to do.
        SetSounds(roots.Find(root => root != null && root.GetType().Name == "SoundManager"));
        Component materials = roots.Find(root => root != null && root.GetType().Name == "MaterialManager");
        // Every public Material field of the material manager is loaded from Resources/Materials
        // under the field's own name; a field whose asset is absent is set to null.
        foreach (FieldInfo field in materials.GetType().GetFields().Where(field => field.FieldType == typeof(Material)))
        {
            field.SetValue(materials, Resources.Load<Material>("Materials/" + field.Name));
        }
        CreateQuickTimeEventUi(uiRoot, roots.Find(root => root != null && root.GetType().Name == "QuickTimeEventManager"));

        // Made after the managers and before the spawners; GameLogic is pointed at it, and it is
        // null when the GameUI type is missing.
        Component gameUi = CreateGameUi(uiRoot);
        Set(gameLogic, "gameUi", gameUi);
        roots.Add(gameUi);
        CreateWavesCounter(gameUi);

        if (level != null)
        {
            // Spawners and placed units need the level data and the cell dictionary; without a
            // level the dictionary is empty anyway.
            CreateSpawners(level, cells);
            CreateLevelUnits(level);
        }

        // Null unless the scene is the tutorial mission; a null tutorial is not added to the
        // roots.
        Component tutorial = CreateTutorial(scene, level, uiRoot, gameUi, cells);
        if (tutorial != null)
        {
            roots.Add(tutorial);
        }

        // Roots are wired with 0, while the nested pieces built earlier were wired as they were
        // made, with 1 or 2.
        foreach (Component root in roots)
        {
            if (root != null)
            {
                SceneBuilder.Wire(root, 0);
            }
        }

        // Closing comes after wiring, so every window was active while SceneBuilder.Wire ran; a
        // window with no GameUI field or a null value is skipped.
        foreach (string window in ClosedWindows)
        {
            GameObject closed = Get(gameUi, window) as GameObject;
            if (closed != null)
            {
                closed.SetActive(false);
            }
        }
        // tutorial may be null; Get then returns null for every name, so nothing is closed for it.
        foreach (Component root in new[] { gameUi, tutorial })
        {
            foreach (string prefab in Prefabs)
            {
                // Only fields holding a Component are closed, through the component's GameObject;
                // a field of any other kind fails the as cast and is ignored.
                Component template = Get(root, prefab) as Component;
                if (template != null)
                {
                    template.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Builds the quick-time UI under the UI root and hands it to the manager; nothing is built
    /// when there is no manager.
    /// </summary>
    private static void CreateQuickTimeEventUi(Transform uiRoot, Component manager)
    {
        if (manager == null)
        {
            return;
        }

        GameObject go = Child(uiRoot, "QuickTimeEventUI");
        Component ui = Add(go, "QuickTimeEventUI");
        Set(ui, "clickButton", Child(go.transform, "clickButton"));
        // Two parallel arrays: sector k and sectorFull k are children of the same UI object, so
        // index k names the same sector in both.
        UISprite[] sectors = new UISprite[QTE_SECTORS];
        UISprite[] fullSectors = new UISprite[QTE_SECTORS];
        for (int k = 0; k < QTE_SECTORS; k++)
        {
            sectors[k] = Child(go.transform, "sector" + k).AddComponent<UISprite>();
            fullSectors[k] = Child(go.transform, "sectorFull" + k).AddComponent<UISprite>();
        }
        Set(ui, "percentSectors", sectors);
        Set(ui, "percentSectorsFull", fullSectors);
        // Wired while still active, then closed; the manager keeps the reference through its
        // quickTimeEventUI field.
        SceneBuilder.Wire(ui, 1);
        go.SetActive(false);
        Set(manager, "quickTimeEventUI", ui);
    }

    private static void CreateWavesCounter(Component gameUi)
    {
        // With no GameUI, or no WavesCounterUI type, no counter is made and nothing else happens.
        Component counter = gameUi != null ? Add(Child(gameUi.transform, "WavesCounterUI"), "WavesCounterUI") : null;
        if (counter == null)
        {
            return;
        }
        // The popup template holds a text label and a PopupFxUI; popups are rooted at the
        // counter's own transform, and the template starts closed.
        GameObject popup = Child(counter.transform, "popupFx");
        Child(popup.transform, "Text").AddComponent<UILabel>();
        Set(counter, "popupFx", Add(popup, "PopupFxUI"));
        Set(counter, "popupsRoot", counter.transform);
        popup.SetActive(false);
    }

    /// <summary>
    /// Gives the sound manager one ambient track and a sound config; skipped when either the
    /// manager or the nested AmbientMusic type is missing.
    /// </summary>
    private static void SetSounds(Component soundManager)
    {
        // The nested type is named with the "+" form that reflection uses for nested types.
        Type ambientType = Game.GetType("SoundManager+AmbientMusic");
        if (soundManager == null || ambientType == null)
        {
            return;
        }

        object ambient = Activator.CreateInstance(ambientType);
        // The track copies the manager's own location type, so its type matches whatever location
        // the manager has.
        Set(ambient, "type", Get(soundManager, "locationType"));
        Set(ambient, "soundId", "ambient");
        // A one-element array of the nested type, built with Array.CreateInstance because the
        // element type is only known at run time.
        Array ambientMusic = Array.CreateInstance(ambientType, 1);
        ambientMusic.SetValue(ambient, 0);
        Set(soundManager, "ambientMusic", ambientMusic);

        TextAsset config = Resources.Load<TextAsset>("SoundConfig");
        if (config == null)
        {
            // The fallback asset is made by invoking TextAsset's non-public instance constructor
            // taking one byte array, given the UTF-8 bytes of SOUNDS.
            config = (TextAsset)Activator.CreateInstance(typeof(TextAsset), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { System.Text.Encoding.UTF8.GetBytes(SOUNDS) }, null);
        }
        Set(soundManager, "m_SoundConfig", config);
    }

    /// <summary>
    /// Reads Resources/Export/&lt;scene&gt; into a new LevelData instance through the instance's
    /// Load method, which receives a read-only memory stream over the asset's bytes.
    /// </summary>
    private static object LoadLevel(string scene)
    {
        TextAsset export = Resources.Load<TextAsset>("Export/" + scene);
        Type levelType = Game.GetType("SelroVan.GameData.LevelData");
        if (export == null || levelType == null)
        {
            Debug.LogError("LevelBuilder: no export of level " + scene);
            return null;
        }

        object level = Activator.CreateInstance(levelType, false, null);
        // The stream is disposed once Load returns; Load is looked up by name alone.
        using (MemoryStream stream = new MemoryStream(export.bytes, false))
        {
            levelType.GetMethod("Load").Invoke(level, new object[] { stream });
        }
        return level;
    }

    /// <summary>
    /// Creates the UI root with its UI camera as a child; the returned transform parents the HUD,
    /// the quick-time UI and the tutorial.
    /// </summary>
    private static Transform CreateUiRoot()
    {
        GameObject ui = new GameObject("UI Root");
        ui.AddComponent<UIRoot>();
        GameObject camera = new GameObject("UICamera");
        camera.transform.parent = ui.transform;
        camera.AddComponent<Camera>();
        camera.AddComponent<UICamera>();
        return ui.transform;
    }

    /// <summary>
    /// Creates one object per cell the map has data for and links each one to its four side
    /// neighbours; cells are returned by Key(i, j), empty when there is no level.
    /// </summary>
    private static Dictionary<long, Component> CreateCells(object level)
    {
        Dictionary<long, Component> cells = new Dictionary<long, Component>();
        if (level == null)
        {
            return cells;
        }

        object map = Get(level, "map");
        int cellNumI = (int)Get(map, "cellNumI");
        int cellNumJ = (int)Get(map, "cellNumJ");
        MethodInfo getCellData = map.GetType().GetMethod("GetCellData");
        GameObject board = new GameObject("Board");
        // NameToLayer returns -1 when the project has no "Cell" layer, and the cells then keep the
        // default layer.
        int cellLayer = LayerMask.NameToLayer("Cell");

        for (int i = 0; i < cellNumI; i++)
        {
            for (int j = 0; j < cellNumJ; j++)
            {
                // Null cell data is a hole: no object is made and the key is absent, so
                // neighbours, spawners and units never find a cell there.
                if (getCellData.Invoke(map, new object[] { i, j }) == null)
                {
                    continue;
                }

                GameObject go = new GameObject("Cell_" + i + "_" + j);
                go.transform.parent = board.transform;
                go.transform.position = CellPosition(i, j);
                if (cellLayer >= 0)
                {
                    go.layer = cellLayer;
                }
                go.AddComponent<MeshRenderer>();
                // A thin flat collider covering the whole 2 by 2 square around the cell's centre.
                go.AddComponent<BoxCollider>().size = new Vector3(CELL_SIZE, 0.1f, CELL_SIZE);

                Component cell = Add(go, "Cell");
                Set(cell, "position", go.transform.position);
                Set(cell, "size", CELL_SIZE);
                Set(cell, "i", i);
                Set(cell, "j", j);
                FieldInfo neighbours = cell.GetType().GetField("neighbours");
                // The neighbours container is created empty from the field's own type, before any
                // AddNeighbour call reaches it.
                neighbours.SetValue(cell, Activator.CreateInstance(neighbours.FieldType));
                cells[Key(i, j)] = cell;
            }
        }

        // Second pass, run once every cell exists, so a neighbour created later in the first loop
        // is still found.
        foreach (KeyValuePair<long, Component> pair in cells)
        {
            int i = (int)Get(pair.Value, "i");
            int j = (int)Get(pair.Value, "j");
            // Right, left, up and down; a key off the board or on a hole is missing and skipped.
            // Each pair is met from both sides: with (0,0) and (1,0) present, (0,0) adds (1,0) and
            // (1,0) adds (0,0), while Key(-1,0) is never found.
            foreach (long neighbour in new[] { Key(i + 1, j), Key(i - 1, j), Key(i, j + 1), Key(i, j - 1) })
            {
                Component other;
                if (cells.TryGetValue(neighbour, out other))
                {
                    // Call invokes the first public AddNeighbour taking one parameter.
                    Call(pair.Value, "AddNeighbour", other);
                }
            }
        }
        return cells;
    }

    // The board's camera: the rig CameraMovement moves and turns, the main camera looking down at it
    // from behind, and the cinematic camera of the attacks
    private static Component CreateCameras(int cellNumI, int cellNumJ)
    {
        // Centred across i and a quarter of the way along j; a 10 by 8 board puts the rig at x =
        // 10 * 2 / 2 = 10 and z = 8 * 2 / 4 = 4.
        GameObject rig = new GameObject("CameraRig");
        rig.transform.position = new Vector3(cellNumI * CELL_SIZE / 2f, 0f, cellNumJ * CELL_SIZE / 4f);

        GameObject main = new GameObject("MainCamera");
        main.tag = "MainCamera";
        main.transform.parent = rig.transform;
        // Placed 14 up and 10 back in the rig's local space, then turned to look at the rig's
        // origin.
        main.transform.localPosition = new Vector3(0f, 14f, -10f);
        Camera camera = main.AddComponent<Camera>();
        main.transform.LookAt(rig.transform);

        // A bare object at the rig's position with only a mesh renderer, handed to CameraMovement
        // as its bounding box.
        GameObject bounds = new GameObject("CameraBounds");
        bounds.transform.position = rig.transform.position;
        bounds.AddComponent<MeshRenderer>();

        Component movement = Add(rig, "CameraMovement");
        Set(movement, "mainCamera", camera);
        Set(movement, "rootTransform", rig.transform);
        Set(movement, "boundingBox", bounds);

        // The cinematic camera is not parented or returned; only its Animator goes to
        // CameraMecanimMovement.
        GameObject cinematic = new GameObject("CinematicCamera");
        Animator animator = cinematic.AddComponent<Animator>();
        Component mecanim = Add(cinematic, "CameraMecanimMovement");
        Set(mecanim, "animator", animator);
        // Only the movement component goes back to Build as a root.
        return movement;
    }

    /// <summary>
    /// Copies the mission record's fields onto MissionParams; nothing is set when either one is
    /// missing.
    /// </summary>
    private static void SetMissionParams(Component missionParams, string scene)
    {
        object mission = FindMission(scene);
        if (missionParams == null || mission == null)
        {
            return;
        }

        Set(missionParams, "sceneIdReadOnly", Get(mission, "id"));
        Set(missionParams, "noMates", Get(mission, "noMates"));
        Set(missionParams, "minCreepsLevel", Get(mission, "minCreepsLevel"));
        Set(missionParams, "maxCreepsLevel", Get(mission, "maxCreepsLevel"));
        FieldInfo forcedMate = missionParams.GetType().GetField("forcedMateId");
        // forcedMateId is read as an int and converted by value to whatever enum type the
        // MissionParams field has.
        forcedMate.SetValue(missionParams, Enum.ToObject(forcedMate.FieldType, (int)Get(mission, "forcedMateId")));
    }

    /// <summary>
    /// Returns the first mission of MissionsDB whose sceneName equals scene exactly, or null;
    /// FlattenHierarchy lets a public static Iterator declared on a base class be found too.
    /// </summary>
    private static object FindMission(string scene)
    {
        Type missions = Game.GetType("SelroVan.GameData.MissionsDB");
        MethodInfo iterator = missions != null ? missions.GetMethod("Iterator", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy) : null;
        if (iterator == null)
        {
            return null;
        }
        foreach (object mission in (IEnumerable)iterator.Invoke(null, null))
        {
            // A null sceneName never equals a non-null scene, so such a mission is passed over.
            if ((string)Get(mission, "sceneName") == scene)
            {
                return mission;
            }
        }
        return null;
    }

    // The HUD: its dialogs have the buttons GameUI finds by name, its hand cards know the HUD, its
    // equipment slots and target icons send their taps to it
    private static Component CreateGameUi(Transform uiRoot)
    {
        GameObject go = new GameObject("GameUI");
        go.transform.parent = uiRoot;
        Component gameUi = Add(go, "GameUI");
        if (gameUi == null)
        {
            return null;
        }

        // the card in use says what it is used for: a text of the key's family by the use (move, use, equip, reload)
        GameObject usePanel = Child(go.transform, "currentUseCardPanel");
        Set(gameUi, "currentUseCardPanel", usePanel);
        GameObject useType = Child(usePanel.transform, "currentUseCardType");
        useType.AddComponent<UILocalize>().key = "label_card_use_0";
        Set(gameUi, "currentUseCardType", useType.AddComponent<UILabel>());

        // The unit controls hold the cards panel, actions label and end-turn group; storing
        // endTurn and unitControls here makes CreateHudButtons reuse them as the windows of
        // endTurnButton and dropCardsButton.
        GameObject controls = Child(go.transform, "unitControls");
        Set(gameUi, "unitControls", controls);
        Set(gameUi, "cardsPanel", Child(controls.transform, "cardsPanel").transform);
        Set(gameUi, "actionsLeftLabel", Child(controls.transform, "actionsLeftLabel").AddComponent<UILabel>());
        Set(gameUi, "endTurn", Child(controls.transform, "endTurn"));

        // The message box is built first and stored, and is one of the templates Build closes at
        // the end.
        Set(gameUi, "messageBox", CreateMessageBox(go.transform));
        // Must run before the revive dialog below: it creates useReviveRuneDialog with its
        // reviveConfirmButton child and stores the dialog in GameUI, which the next lines read
        // back.
        CreateHudButtons(gameUi);
        // the revive's dialog tells the runes the player has and, on its confirm button, the runes it costs
        GameObject revive = (GameObject)Get(gameUi, "useReviveRuneDialog");
        Component reviveDialog = Add(revive, "ReviveDialogUI");
        // FindChild finds the button CreateHudButtons made; the GameButtonUI is given that
        // button's UIButtonMessage, whose tap still goes to GameUI's OnReviveButtonClick.
        GameObject reviveConfirm = revive.transform.FindChild("reviveConfirmButton").gameObject;
        Component reviveButton = Add(reviveConfirm, "GameButtonUI");
        Set(reviveButton, "buttonMessage", reviveConfirm.GetComponent<UIButtonMessage>());
        Child(reviveConfirm.transform, "Label").AddComponent<UILabel>();
        Set(reviveDialog, "leftButton", reviveButton);
        SceneBuilder.Wire(reviveDialog, 1);

        // the victory screen is closed, with one skull its experience row is made of (its image shows when earned)
        GameObject victory = Child(go.transform, "victoryChallengeScreen");
        // Closed before any of its components are added, and its xpSkulls array holds only the one
        // skull made here.
        victory.SetActive(false);
        Component victoryScreen = Add(victory, "VictoryChallengesScreenUI");
        GameObject skull = Child(victory.transform, "xpSkull");
        Child(skull.transform, "Skull").SetActive(false);
        Set(victoryScreen, "xpSkulls", new[] { skull });
        Set(victoryScreen, "frame", CreateFrame(victory.transform));
        // each challenge slides in after the one before; the row is its plate, whose completion shows the
        // completion icon midway and tells the screen its end
        GameObject challenge = Child(victory.transform, "challengePrefab");
        challenge.AddComponent<TweenPosition>();
        Component challengeUi = Add(challenge, "VictoryChallengeUI");
        Set(challengeUi, "background", challenge.AddComponent<UISprite>());
        AnimationClip complete = new AnimationClip();
        complete.AddEvent(new AnimationEvent { functionName = "OnEnableCompleteIcon", time = 0.5f });
        complete.AddEvent(new AnimationEvent { functionName = "OnEndCompleteAnimation", time = 1f });
        challenge.AddComponent<Animation>().AddClip(complete, "ChallengeComplete");
        // The row is wired first, then FillObjects builds only those plain serialized fields still
        // null after wiring.
        SceneBuilder.Wire(challengeUi, 2);
        FillObjects(challengeUi, challenge.transform);
        Set(victoryScreen, "challengePrefab", challengeUi);
        SceneBuilder.Wire(victoryScreen, 1);
        Set(gameUi, "victoryChallengeScreen", victoryScreen);

        // The small card is stored as GameUI's smallCardContainerPrefab, which Build closes after
        // wiring.
        GameObject container = Child(go.transform, "SmallCardContainer");
        Component smallCard = Add(container, "SmallCardContainer");
        Set(smallCard, "gameUI", gameUi);
        SceneBuilder.Wire(smallCard, 1);
        Set(gameUi, "smallCardContainerPrefab", smallCard);

        // Slots are made inside the unit controls; each sends taps to GameUI's OnEquipSlotClick
        // and gets its index, and is wired in the loop below instead of in Buttons.
        Array equipSlots = Buttons(controls.transform, gameUi, "EquipSlotUI", "EquipSlot", EQUIP_SLOTS, "OnEquipSlotClick", true);
        for (int index = 0; index < equipSlots.Length; index++)
        {
            Component slot = (Component)equipSlots.GetValue(index);
            // Mirrors the index: slot 0 gets slot Length - 1 and back, so with two slots each
            // points at the other.
            Set(slot, "neighborSlot", equipSlots.GetValue(equipSlots.Length - 1 - index));
            SceneBuilder.Wire(slot, 1);
            // FillObjects must run before the inner loop, which reads the root object of the
            // slot's normalSlot and bigSlot.
            FillObjects(slot, slot.transform);
            foreach (string visual in new[] { "normalSlot", "bigSlot" })
            {
                // Taps on each visual's root go to the slot's own OnSlotClick, besides the slot
                // object's message to GameUI.
                UIButtonMessage tap = ((GameObject)Get(Get(slot, visual), "root")).AddComponent<UIButtonMessage>();
                tap.target = slot.gameObject;
                tap.functionName = "OnSlotClick";
            }
        }
        Set(gameUi, "equipSlots", equipSlots);
        // Six target icons under GameUI, not indexed, so Buttons wires each one as it makes it.
        Set(gameUi, "targetsIcons", Buttons(go.transform, gameUi, "TargetSelectionUI", "Target", HAND_SIZE, "OnTargetClick", false));
        return gameUi;
    }

    // A screen's frame (its copy is made by the screen): its top comes in by a tween, whose end the
    // screen hears
    private static Component CreateFrame(Transform parent)
    {
        GameObject go = Child(parent, "frame");
        Component frame = Add(go, "Frame");
        if (frame == null)
        {
            return null;
        }

        // The top child is stored under this field name, carrying the tween the frame drives.
        GameObject top = Child(go.transform, "topCeneter");
        top.AddComponent<TweenPosition>();
        Set(frame, "topCeneter", top.transform);
        SceneBuilder.Wire(frame, 2);
        // Closed after wiring, and returned null when the Frame type is missing.
        go.SetActive(false);
        return frame;
    }

    /// <summary>
    /// Creates the message box with three ButtonReference children that send OnButtonClick to the
    /// box's own object; returns null without the MessageBox type, leaving GameUI's field null.
    /// </summary>
    private static Component CreateMessageBox(Transform parent)
    {
        GameObject go = Child(parent, "messageBox");
        Component messageBox = Add(go, "MessageBox");
        if (messageBox == null)
        {
            return null;
        }

        foreach (string name in new[] { "leftButton", "middleButton", "rightButton" })
        {
            Component button = Add(Child(go.transform, name), "ButtonReference");
            Set(button, "target", go);
            Set(button, "targetFunction", "OnButtonClick");
            SceneBuilder.Wire(button, 2);
            Set(messageBox, name, button);
        }
        SceneBuilder.Wire(messageBox, 1);
        return messageBox;
    }

    /// <summary>
    /// For each HudButtons row, creates the button under its window, or directly under GameUI when
    /// the window is null, and sends its tap to the row's handler on GameUI.
    /// </summary>
    private static void CreateHudButtons(Component gameUi)
    {
        for (int k = 0; k < HudButtons.GetLength(0); k++)
        {
            Transform parent = gameUi.transform;
            string window = HudButtons[k, 0];
            if (window != null)
            {
                // A window already in a GameUI field is reused, so rows share one object, such as
                // the four buttons of bigCardContainer; otherwise it is made and stored, when
                // GameUI has such a field.
                GameObject dialog = Get(gameUi, window) as GameObject;
                if (dialog == null)
                {
                    dialog = Child(gameUi.transform, window);
                    Set(gameUi, window, dialog);
                }
                parent = dialog.transform;
            }

            string name = HudButtons[k, 1];
            GameObject button = Child(parent, name);
            // The button's own GameUI field is filled only while empty; a button with no such
            // field is still made and still taps GameUI.
            if (Get(gameUi, name) == null)
            {
                Set(gameUi, name, button);
            }
            UIButtonMessage message = button.AddComponent<UIButtonMessage>();
            message.target = gameUi.gameObject;
            message.functionName = HudButtons[k, 2];
        }
    }

    /// <summary>
    /// Creates count children named prefix0, prefix1 and so on, each tapping function on GameUI and
    /// carrying a typeName component, and returns them in an array of that type; "Target" with 6
    /// gives Target0 to Target5.
    /// </summary>
    private static Array Buttons(Transform parent, Component gameUi, string typeName, string prefix, int count, string function, bool indexed)
    {
        Type type = Game.GetType(typeName);
        Array buttons = Array.CreateInstance(type, count);
        for (int index = 0; index < count; index++)
        {
            GameObject go = Child(parent, prefix + index);
            UIButtonMessage message = go.AddComponent<UIButtonMessage>();
            message.target = gameUi.gameObject;
            message.functionName = function;

            Component button = go.AddComponent(type);
            // Indexed buttons get their index and are left for the caller to wire; the rest are
            // wired at once.
            if (indexed)
            {
                Set(button, "index", index);
            }
            else
            {
                SceneBuilder.Wire(button, 1);
            }
            buttons.SetValue(button, index);
        }
        return buttons;
    }

    // A spawner for each of the level's, on its cells; a player's spawner has a unit for each of the
    // player's units, the others one for each unit they spawn
    private static void CreateSpawners(object level, Dictionary<long, Component> cells)
    {
        // Both nested types are needed; without either, no spawner is made at all.
        Type spawnCellType = Game.GetType("Spawner+SpawnCell");
        Type spawnUnitType = Game.GetType("Spawner+SpawnUnit");
        if (spawnCellType == null || spawnUnitType == null)
        {
            return;
        }

        foreach (object data in (IEnumerable)Get(level, "spawners"))
        {
            bool isPlayerSpawn = (bool)Get(data, "isPlayerSpawn");
            int questObjectId = (int)Get(data, "questObjectId");
            IList dataCells = (IList)Get(data, "cells");

            GameObject go = new GameObject("Spawner_" + questObjectId);
            // A spawner with no cells stays at the world origin.
            if (dataCells.Count > 0)
            {
                go.transform.position = CellPosition((int)Get(dataCells[0], "i"), (int)Get(dataCells[0], "j"));
            }
            Component spawner = Add(go, isPlayerSpawn ? "PlayerSpawner" : "Spawner");
            Set(spawner, "questObjectId", questObjectId);
            Set(spawner, "spawnOnStart", Get(data, "spawnOnStart"));

            Array spawnCells = Array.CreateInstance(spawnCellType, dataCells.Count);
            for (int k = 0; k < dataCells.Count; k++)
            {
                object spawnCell = Activator.CreateInstance(spawnCellType);
                Component cell;
                // A cell missing from the board leaves this spawn cell's cell null instead of
                // failing.
                cells.TryGetValue(Key((int)Get(dataCells[k], "i"), (int)Get(dataCells[k], "j")), out cell);
                Set(spawnCell, "cell", cell);
                spawnCells.SetValue(spawnCell, k);
            }
            Set(spawner, "spawnCells", spawnCells);

            List<string> paths = new List<string>();
            if (isPlayerSpawn)
            {
                foreach (string playerUnit in PlayerUnits)
                {
                    paths.Add(PLAYER_UNITS_PATH + playerUnit);
                    PrepareUnitPrefab(PLAYER_UNITS_PATH + playerUnit, 0);
                }
            }
            else
            {
                // The units list is read as ints; each id gives both its resource path and its
                // prefab.
                foreach (int unitDataId in (IEnumerable<int>)Get(data, "units"))
                {
                    paths.Add(UnitPath(unitDataId));
                    // PrepareUnitPrefab runs for every id, even repeated ones, but composes a
                    // given prefab only once.
                    PrepareUnitPrefab(UnitPath(unitDataId), unitDataId);
                }
            }

            Array spawnUnits = Array.CreateInstance(spawnUnitType, paths.Count);
            for (int k = 0; k < paths.Count; k++)
            {
                object spawnUnit = Activator.CreateInstance(spawnUnitType);
                Set(spawnUnit, "path", paths[k]);
                spawnUnits.SetValue(spawnUnit, k);
            }
            Set(spawner, "spawnUnits", spawnUnits);
        }
    }

    // The units on the board when the level starts stand on their cells; each kind of unit has its
    // prefab too, for a resumed game (the player's hero and mates among them) and for the units cards make
    private static void CreateLevelUnits(object level)
    {
        // Every value of the DataType enum gets its prefab prepared, whether or not this level
        // uses it.
        foreach (object kind in Enum.GetValues(Game.GetType("UnitsTypes+DataType")))
        {
            // Convert.ToInt32 on the boxed enum gives its numeric value, used both for the path
            // and as the unit's data id.
            PrepareUnitPrefab(UnitPath(Convert.ToInt32(kind)), Convert.ToInt32(kind));
        }
        foreach (object unit in (IEnumerable)Get(level, "units"))
        {
            // A unit whose GetCell returns null is skipped and gets no object.
            object cell = Call(unit, "GetCell");
            int dataId = (int)Get(unit, "dataId");
            if (cell == null)
            {
                continue;
            }

            // Placed units are scene objects composed from scratch, not copies of the prefabs.
            GameObject go = new GameObject("Unit_" + Get(unit, "id"));
            go.transform.position = CellPosition((int)Get(cell, "i"), (int)Get(cell, "j"));
            ComposeUnit(go, dataId);
        }
    }

    /// <summary>
    /// The path comes from the game's static Spawner.GetUnitPath, so prefabs and spawners use the
    /// same path for an id.
    /// </summary>
    private static string UnitPath(int unitDataId)
    {
        MethodInfo path = Game.GetType("Spawner").GetMethod("GetUnitPath");
        return (string)path.Invoke(null, new object[] { unitDataId });
    }

    /// <summary>
    /// Composes the loaded prefab in memory only while it has no Unit component; since ComposeUnit
    /// adds Unit, a second call for the same path finds it and does nothing, and a missing prefab
    /// is skipped.
    /// </summary>
    private static void PrepareUnitPrefab(string path, int unitDataId)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        Type unitType = Game.GetType("Unit");
        if (prefab != null && unitType != null && prefab.GetComponent(unitType) == null)
        {
            ComposeUnit(prefab, unitDataId);
        }
    }

    // A blank unit: its body has no model, so the animator animates the unit's own object. Its lists
    // are empty and it has no weapon bones. Its HUD shows its stats panel while it has the highlight to turn.
    private static void ComposeUnit(GameObject go, int unitDataId)
    {
        // The data id is converted by value to the enum type of UnitParams' dataId field.
        Component unitParams = Add(go, "UnitParams");
        if (unitParams != null)
        {
            FieldInfo dataId = unitParams.GetType().GetField("dataId");
            dataId.SetValue(unitParams, Enum.ToObject(dataId.FieldType, unitDataId));
        }
        Add(go, "Health");
        Add(go, "DamageTextSpawner");
        Add(go, "WeaponHolder");
        Component hud = Add(go, "UnitHUD");
        Set(hud, "statsUiPrefab", UnitStatsPanel());
        GameObject highlight = Child(go.transform, "highlight");
        highlight.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materials/UnitHighlight");
        Set(hud, "highlight", highlight);
        // Each composed unit gets its own new controller from UnitAnimatorController; none is
        // shared.
        go.AddComponent<Animator>().runtimeAnimatorController = UnitAnimatorController();
        Component animation = Add(go, "UnitMecanimAnimation");
        Set(animation, "mesh", go);
        Add(go, "Unit");

        // Every MonoBehaviour on the object, including ones it already had, gets its null
        // serialized arrays, lists and strings made empty.
        foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
        {
            FillEmpty(component);
        }
    }

    // The stats panel each unit's HUD copies: its health, effort, cards and defence; the effort's icon
    // pulses while the tutorial points at it. Like the unit prefabs, it outlives the level's scene.
    private static Component UnitStatsPanel()
    {
        // Made once per session; every later call returns the same component.
        if (_statsPanel != null)
        {
            return _statsPanel;
        }

        GameObject go = new GameObject("UnitStatsUI");
        _statsPanel = Add(go, "UnitStatsUI");
        foreach (string name in new[] { "Health", "Effort", "Cards", "Defence" })
        {
            // Each label goes to the field named by its child name lower-cased: health, effort,
            // cards and defence.
            Set(_statsPanel, name.ToLower(), Child(go.transform, name).AddComponent<UILabel>());
        }
        // The Effort label's scale swings between its start and 1.3 in x and y; the tween starts
        // disabled.
        TweenScale pulse = go.transform.FindChild("Effort").gameObject.AddComponent<TweenScale>();
        pulse.to = new Vector3(1.3f, 1.3f, 1f);
        pulse.style = UITweener.Style.PingPong;
        pulse.enabled = false;
        go.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(go);
        return _statsPanel;
    }

    // A unit's animator controller: the states the game asks for by their tags, each reached by its
    // parameter and back to idle when done; the dead stay after death until revived. An attack, slowed
    // down by the rage attack's slow motion, outlasts the quick-time window (which runs in real time).
    private static RuntimeAnimatorController UnitAnimatorController()
    {
        RuntimeAnimatorController controller = new RuntimeAnimatorController();
        controller.AddState("Idle", "Idle", 1f, null, "Revive");
        controller.AddState("Spawn", "Spawn", 0.5f, "Idle", "Spawn");
        controller.AddState("Run", "Run", 0.5f, "Idle", "Walk");
        controller.AddState("Jump", "Jump", 0.5f, "Idle", "Jump");
        controller.AddState("Attack", "Attack", 1f, "Idle", "Attack");
        controller.AddState("TakeDamage", "TakeDamage", 0.5f, "Idle", "TakeDamage");
        controller.AddState("Death", "Death", 1f, "AfterDeath", "Death");
        controller.AddState("AfterDeath", "AfterDeath", 1f, null);
        return controller;
    }

    /// <summary>
    /// Replaces null serialized fields: arrays with empty arrays of their element type,
    /// List&lt;T&gt; with a new empty list and strings with ""; set fields and all other types are
    /// left alone.
    /// </summary>
    private static void FillEmpty(object target)
    {
        foreach (FieldInfo field in SerializedFields(target))
        {
            if (field.GetValue(target) != null)
            {
                continue;
            }
            Type type = field.FieldType;
            if (type.IsArray)
            {
                field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                field.SetValue(target, Activator.CreateInstance(type));
            }
            else if (type == typeof(string))
            {
                field.SetValue(target, "");
            }
        }
    }

    // The serialized plain objects of a component (a slot's visuals...): each gets an object under the
    // parent as its root, with what it refers to under that root
    private static void FillObjects(object target, Transform parent)
    {
        foreach (FieldInfo field in SerializedFields(target))
        {
            Type type = field.FieldType;
            // Skips set fields, value types, Unity objects, strings, arrays, generic types and
            // classes without [Serializable]; only null plain serializable class fields are built.
            if (field.GetValue(target) != null || !type.IsClass || typeof(UnityEngine.Object).IsAssignableFrom(type) ||
                !type.IsDefined(typeof(SerializableAttribute), false) || type == typeof(string) || type.IsArray || type.IsGenericType)
            {
                continue;
            }

            // Activator.CreateInstance here needs a public parameterless constructor on the
            // field's type.
            object value = Activator.CreateInstance(type);
            GameObject root = Child(parent, field.Name);
            foreach (FieldInfo member in SerializedFields(value))
            {
                if (member.FieldType == typeof(GameObject))
                {
                    // A GameObject member named root gets the field's own object; others get a
                    // child named after the member, so a normalSlot field with members root and
                    // icon gives normalSlot and normalSlot/icon.
                    member.SetValue(value, member.Name == "root" ? root : Child(root.transform, member.Name));
                }
                else if (typeof(Component).IsAssignableFrom(member.FieldType) && !member.FieldType.IsAbstract)
                {
                    // Each component member of a concrete type gets a child carrying a new
                    // component of that type, wired at once.
                    Component component = Child(root.transform, member.Name).AddComponent(member.FieldType);
                    SceneBuilder.Wire(component, 2);
                    member.SetValue(value, component);
                }
            }
            // The built object's remaining null arrays, lists and strings are emptied before it is
            // stored in the field.
            FillEmpty(value);
            field.SetValue(target, value);
        }
    }

    /// <summary>
    /// Yields, lazily, the public or [SerializeField] fields that are neither readonly nor
    /// [NonSerialized], on the type and its bases up to but not including MonoBehaviour or object.
    /// </summary>
    private static IEnumerable<FieldInfo> SerializedFields(object target)
    {
        for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
        {
            // DeclaredOnly with the base walk returns each field once, including private fields of
            // base types, which GetFields on the derived type alone would miss.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                {
                    continue;
                }
                if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                {
                    yield return field;
                }
            }
        }
    }

    // The steps of the first mission's tutorial: the intro messages, a move to the cell ahead of the first
    // of the player's units, a weapon equipped, the end of the turn, then the steps that wait for their moment
    private static Component CreateTutorial(string scene, object level, Transform uiRoot, Component gameUi, Dictionary<long, Component> cells)
    {
        object mission = FindMission(scene);
        Type sequenceType = Game.GetType("TutorialManager+TutorialSequence");
        // Null unless the scene's mission has the tutorial id, the sequence type exists and there
        // is a GameUI, whose equip slots and end-turn button the steps use.
        if (mission == null || (int)Get(mission, "id") != TUTORIAL_MISSION_ID || sequenceType == null || gameUi == null)
        {
            return null;
        }

        GameObject go = new GameObject("TutorialManager");
        go.transform.parent = uiRoot;
        Component manager = Add(go, "TutorialManager");

        // The hint template lives under the tutorial manager; taps on its close collider send
        // OnHide to the hint's own object.
        GameObject hint = Child(go.transform, "hintWindowPrefab");
        Component hintUi = Add(hint, "HintUI");
        GameObject closeCollider = Child(hint.transform, "closeCollider");
        Set(hintUi, "closeCollider", closeCollider.AddComponent<BoxCollider>());
        UIButtonMessage close = closeCollider.AddComponent<UIButtonMessage>();
        close.target = hint;
        close.functionName = "OnHide";
        SceneBuilder.Wire(hintUi, 1);
        Set(manager, "hintWindowPrefab", hintUi);

        // The last argument is the message count: 2 gives tutorial_intro_0 and tutorial_intro_1
        // keys.
        Component intro = Step(go, "TapToContinueTutorial", "tutorial_intro", 2);
        Component chooseCard = Step(go, "ChooseCardTutorial", "tutorial_choose_card", 1);
        Set(chooseCard, "cardIndex", 0);
        Component chooseMove = Step(go, "ChooseCardActionTutorial", "tutorial_choose_move", 1);
        Component move = Step(go, "MoveTutorial", "tutorial_move", 3);
        // the weapon, the next card of the hand, equipped into both hands through the first slot
        Component chooseWeapon = Step(go, "ChooseCardTutorial", "tutorial_choose_card", 1);
        Component chooseEquip = Step(go, "ChooseCardActionTutorial", "tutorial_choose_equip", 1);
        SetEnum(chooseEquip, "actionType", "Equip");
        Component equipSlot = Step(go, "ChooseEquipSlotTutorial", "tutorial_equip_slot", 1);
        // Read back from GameUI as built by CreateGameUi: slot 0 is equipped and slot 1 disabled.
        Array equipSlots = (Array)Get(gameUi, "equipSlots");
        Set(equipSlot, "slotToEquip", equipSlots.GetValue(0));
        Set(equipSlot, "slotToDisable", equipSlots.GetValue(1));
        Component endTurn = Step(go, "PressButtonTutorial", "tutorial_end_turn", 1);
        // When GameUI has no endTurnButton stored, a new child of that name is made under GameUI.
        Set(endTurn, "button", Get(gameUi, "endTurnButton") ?? Child(gameUi.transform, "endTurnButton"));
        Set(endTurn, "isEndTurnConfirmation", false);
        // on a later turn: before the first attack, the card whose effort is below the enemies' (the
        // effort step chooses it), the trigger card in hand, the use of an area card
        Component effort = Step(go, "EffortTutorial", "tutorial_effort", 0);
        Component effortIcon = Step(go, "TapToContinueEffortIconAnimTutorial", "tutorial_effort", 1);
        Component chooseAttack = Step(go, "ChooseCardTutorial", "tutorial_choose_attack", 1);
        Component chooseUse = Step(go, "ChooseCardActionTutorial", "tutorial_choose_use", 1);
        SetEnum(chooseUse, "actionType", "Use");
        Component trigger = Step(go, "TriggerTutorial", "tutorial_trigger", 0);
        Component triggerCard = Step(go, "TapToContinueTutorial", "tutorial_trigger", 1);
        Component useArea = Step(go, "CardUseAreaTutorial", "tutorial_use_area", 1);
        SetEnum(useArea, "areaType", "AOE");

        // the first of the player's units to act: a unit of his on the board, else the hero on the first
        // cell of his spawner; it faces up (+j)
        Component firstCell = FindFirstPlayerUnitCell(level, cells);
        if (firstCell != null)
        {
            int i = (int)Get(firstCell, "i");
            int j = (int)Get(firstCell, "j");
            Component target;
            Component direction;
            // Both the cell one ahead and the cell two ahead must exist, else the move step gets
            // no fixed cells; a first cell at (3,0) gives target (3,1) and direction (3,2).
            if (cells.TryGetValue(Key(i, j + 1), out target) && cells.TryGetValue(Key(i, j + 2), out direction))
            {
                Set(move, "fixedCell", target);
                Set(move, "fixedDirectionCell", direction);
            }
        }

        // Steps go into the sequence's tutorials list in this order; a null step, from a missing
        // type, is dropped and the rest keep their order.
        object sequence = Activator.CreateInstance(sequenceType);
        IList steps = (IList)Get(sequence, "tutorials");
        foreach (Component step in new[] { intro, chooseCard, chooseMove, move, chooseWeapon, chooseEquip, equipSlot, endTurn,
            effort, effortIcon, chooseAttack, chooseUse, trigger, triggerCard, useArea })
        {
            if (step != null)
            {
                steps.Add(step);
            }
        }
        // This single sequence is appended to the manager's own list.
        IList sequences = (IList)Get(manager, "tutorialSequences");
        sequences.Add(sequence);
        return manager;
    }

    /// <summary>
    /// Looks first for a placed team 0 unit that IsMovable and stands on a board cell, in the
    /// level's order; otherwise takes the first spawn cell of the first player spawner found; null
    /// if neither exists.
    /// </summary>
    private static Component FindFirstPlayerUnitCell(object level, Dictionary<long, Component> cells)
    {
        foreach (object unit in level != null ? (IEnumerable)Get(level, "units") : new object[0])
        {
            object cell = Call(unit, "GetCell");
            Component first;
            if ((int)Get(unit, "team") == 0 && (bool)Call(unit, "IsMovable") && cell != null &&
                cells.TryGetValue(Key((int)Get(cell, "i"), (int)Get(cell, "j")), out first))
            {
                return first;
            }
        }

        // The player spawners searched here exist only because CreateSpawners ran earlier in
        // Build.
        Type playerSpawner = Game.GetType("PlayerSpawner");
        foreach (GameObject go in EngineHost.SceneObjects())
        {
            Component spawner = playerSpawner != null ? go.GetComponent(playerSpawner) : null;
            Array spawnCells = spawner != null ? (Array)Get(spawner, "spawnCells") : null;
            if (spawnCells != null && spawnCells.Length > 0)
            {
                // Can be null when that spawn cell lay outside the board.
                return (Component)Get(spawnCells.GetValue(0), "cell");
            }
        }
        return null;
    }

    // A step of the tutorial that runs while the player's last mission is this one, with its messages
    // keyed <text>_<n>_header and <text>_<n>_text
    private static Component Step(GameObject manager, string typeName, string text, int messages)
    {
        Component step = Add(manager, typeName);
        Type messageType = Game.GetType("AbstractTutorial+Message");
        if (step == null || messageType == null)
        {
            return step;
        }

        Set(step, "lastMissionId", TUTORIAL_MISSION_ID);
        IList list = (IList)Get(step, "messages");
        for (int n = 0; n < messages; n++)
        {
            object message = Activator.CreateInstance(messageType);
            Set(message, "headerKey", text + "_" + n + "_header");
            Set(message, "textKey", text + "_" + n + "_text");
            list.Add(message);
        }
        return step;
    }

    /// <summary>
    /// Sets a public field by enum member name; nothing happens for a null target or a missing
    /// field.
    /// </summary>
    private static void SetEnum(object target, string name, string value)
    {
        FieldInfo field = target != null ? target.GetType().GetField(name) : null;
        if (field != null)
        {
            field.SetValue(target, Enum.Parse(field.FieldType, value));
        }
    }

    /// <summary>
    /// Centre of cell (i, j) at ground height; cell (0,3) lies at (1, 0, 7).
    /// </summary>
    private static Vector3 CellPosition(int i, int j)
    {
        return new Vector3((i + 0.5f) * CELL_SIZE, 0f, (j + 0.5f) * CELL_SIZE);
    }

    /// <summary>
    /// Packs i into the high 32 bits and j into the low ones; the uint cast stops a negative j from
    /// sign-extending over i. Key(2,3) = 2 * 4294967296 + 3 = 8589934595.
    /// </summary>
    private static long Key(int i, int j)
    {
        return ((long)i << 32) | (uint)j;
    }

    /// <summary>
    /// A new object placed under parent; setting Transform.parent keeps its world position, which
    /// is the origin.
    /// </summary>
    private static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go;
    }

    /// <summary>
    /// Adds the named game type, or returns null when the type is missing; Get and Set ignore a
    /// null target.
    /// </summary>
    private static Component Add(GameObject go, string typeName)
    {
        Type type = Game.GetType(typeName);
        return type == null ? null : go.AddComponent(type);
    }

    /// <summary>
    /// Reads an instance field, else an instance property, public or not; a null target or unknown
    /// name gives null, and private fields declared on base classes are not found this way.
    /// </summary>
    private static object Get(object target, string name)
    {
        if (target == null)
        {
            return null;
        }
        Type type = target.GetType();
        FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (field != null)
        {
            return field.GetValue(target);
        }
        PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        return property != null ? property.GetValue(target) : null;
    }

    /// <summary>
    /// Writes an instance field only, public or not; properties are never set, and a null target or
    /// unknown name is ignored silently.
    /// </summary>
    private static void Set(object target, string name, object value)
    {
        if (target == null)
        {
            return;
        }
        FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (field != null)
        {
            field.SetValue(target, value);
        }
    }

    /// <summary>
    /// Invokes the first public method with this name and argument count, whichever overload
    /// reflection lists first; returns null when there is none.
    /// </summary>
    private static object Call(object target, string method, params object[] args)
    {
        MethodInfo info = target.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
        return info != null ? info.Invoke(target, args) : null;
    }

    /// <summary>
    /// Calls a public static parameterless method by name, doing nothing when the type or method is
    /// missing.
    /// </summary>
    private static void CallStatic(string typeName, string method)
    {
        Type type = Game.GetType(typeName);
        MethodInfo info = type != null ? type.GetMethod(method, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null) : null;
        if (info != null)
        {
            info.Invoke(null, null);
        }
    }
}
