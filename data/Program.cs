// The exporter: writes src/Resources/Export/<file>.bytes from the tables data/<table>.json (arrays of rows
// keyed by the [Data(name = ...)] column names) and the levels data/levels/<scene>.json.
//
//     dotnet run --project data [-- <project root>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using SelroVan;
using SelroVan.AI;
using SelroVan.GameData;
using SelroVan.QuestEvents;

public static class Program
{
    private static string _dataDir;
    private static string _exportDir;

    /// <summary>
    /// Runs three passes in a fixed order: every table is exported, then every export is loaded
    /// back into its database, then the levels are exported. Levels therefore see the tables as the
    /// game would load them from the files. Any exception anywhere ends the run with its message on
    /// stderr and exit code 1, so a calling script can judge success by the exit code alone.
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            // An explicit argument wins and is made absolute against the current directory;
            // without one, FindRoot walks up the folders to find the project.
            string root = args.Length > 0 ? Path.GetFullPath(args[0]) : FindRoot();
            _dataDir = Path.Combine(root, "data");
            _exportDir = Path.Combine(root, "src", "Resources", "Export");
            // CreateDirectory does nothing when the folder already exists, and every output is
            // opened with File.Create, so a repeated run overwrites earlier exports instead of
            // failing.
            Directory.CreateDirectory(_exportDir);

            // in the order GameDataManager loads them: the decks need the cards
            IDatabase[] databases = GetDatabases();
            foreach (IDatabase db in databases)
            {
                // Each table is written before any is read back, so every .bytes file exists by
                // the time ReadBack opens it.
                ExportTable(db);
            }
            foreach (IDatabase db in databases)
            {
                // This pass replaces what each database holds with what its file gives back. It
                // also rejects a file whose Load leaves bytes unread, so a Save and Load pair that
                // disagree stops the run here rather than in the game.
                ReadBack(db);
            }
            // Runs once, after every database holds its read-back contents and before any level is
            // exported.
            CardsDB.Link();

            // Every *.json in data/levels is exported, one scene per file. Directory.GetFiles
            // throws when the levels folder is missing, which ends the run with code 1.
            foreach (string levelFile in Directory.GetFiles(Path.Combine(_dataDir, "levels"), "*.json"))
            {
                ExportLevel(levelFile);
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("export failed: " + e);
            return 1;
        }
    }

    /// <summary>
    /// Export and read-back both run in this array's order, so a database whose rows refer to
    /// another's must come after it. Most entries come from Instance(), while GameParameters,
    /// UnitsDB, CardsDB and DecksDB are built with new on each call.
    /// </summary>
    private static IDatabase[] GetDatabases()
    {
        return new IDatabase[]
        {
            LanguagesDB.Instance(),
            new GameParameters(),
            PvpGroupsDB.Instance(),
            BuffsDB.Instance(),
            UpgradesDB.Instance(),
            UpgradeSlotsDB.Instance(),
            CraftChancesDB.Instance(),
            RewardsDB.Instance(),
            DailyRewardsDB.Instance(),
            WeaponsVisualDB.Instance(),
            ColorsDB.Instance(),
            MissionsDB.Instance(),
            CharactersDB.Instance(),
            ChallengesDB.Instance(),
            LevelExperienceDB.Instance(),
            InappsDB.Instance(),
            WeaponsDB.Instance(),
            new UnitsDB(),
            new CardsDB(),
            new DecksDB(),
            AchievementsDB.Instance(),
            AchievementsByStoreDB.Instance(),
            SuggestionsDB.Instance(),
            RevolverSuggestionsDB.Instance(),
            AIDataDB.Instance(),
            CoolDownDB.Instance(),
            CraftGroupsDB.Instance()
        };
    }

    /// <summary>
    /// Tries the current directory first, then the executable's folder, walking each up to the
    /// file-system root. A folder holding data/Exporter.csproj is the root itself; a folder holding
    /// Exporter.csproj directly is data, so its parent is returned. Run from
    /// &lt;root&gt;/data/bin/Debug, the walk reaches &lt;root&gt;/data on its third step, finds the
    /// project there and returns &lt;root&gt;.
    /// </summary>
    private static string FindRoot()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "data", "Exporter.csproj")))
                {
                    return dir.FullName;
                }
                // The Parent check stops a project file at a drive root from yielding no root at
                // all.
                if (File.Exists(Path.Combine(dir.FullName, "Exporter.csproj")) && dir.Parent != null)
                {
                    return dir.Parent.FullName;
                }
            }
        }
        // Reached only when neither starting point has the project anywhere above it.
        throw new Exception("data/Exporter.csproj not found above " + Directory.GetCurrentDirectory());
    }

    #region Tables

    private static void ExportTable(IDatabase db)
    {
        // The database names its own table and output file; the table file is data/<table>.json.
        string tableFile = Path.Combine(_dataDir, db.GetTableName() + ".json");
        List<ValuesMap> rows = ReadRows(tableFile);

        // Clear comes first, so rows from an earlier fill of the same database are not carried
        // into the file.
        db.Clear();
        for (int i = 0; i < rows.Count; i++)
        {
            try
            {
                db.AddItem(rows[i]);
            }
            catch (Exception e)
            {
                // Rows are counted from 1 in the message, matching their place in the JSON array:
                // the third object is reported as row 3. The original exception stays as the inner
                // exception.
                throw new Exception(tableFile + ", row " + (i + 1) + ": " + e.Message, e);
            }
        }

        // File.Create truncates an existing export, so a table that shrank leaves no old bytes at
        // the end of its file.
        using (FileStream stream = File.Create(ExportPath(db.GetFileName())))
        {
            db.Save(stream);
        }
        Console.WriteLine(db.GetTableName() + ": " + rows.Count + " rows -> " + db.GetFileName() + GameDataManager.DATA_EXTENSION);
    }

    private static void ReadBack(IDatabase db)
    {
        // Clear first, so Load starts from an empty database rather than adding to what
        // ExportTable put in it.
        db.Clear();
        using (FileStream stream = File.OpenRead(ExportPath(db.GetFileName())))
        {
            db.Load(stream);
            // Leftover bytes mean Save wrote more than Load reads; the exception gives their
            // count, e.g. "12 bytes left unread".
            if (stream.Position != stream.Length)
            {
                throw new Exception(db.GetFileName() + ": " + (stream.Length - stream.Position) + " bytes left unread");
            }
        }
    }

    /// <summary>
    /// The root must be a JSON array of objects, since EnumerateArray and EnumerateObject throw on
    /// anything else. Each object becomes one ValuesMap keyed by its property names, and an empty
    /// array gives no rows.
    /// </summary>
    private static List<ValuesMap> ReadRows(string file)
    {
        List<ValuesMap> rows = new List<ValuesMap>();
        using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), JsonOptions()))
        {
            foreach (JsonElement row in document.RootElement.EnumerateArray())
            {
                ValuesMap map = new ValuesMap();
                foreach (JsonProperty column in row.EnumerateObject())
                {
                    map[column.Name] = ToValue(column.Value);
                }
                rows.Add(map);
            }
        }
        return rows;
    }

    private static JsonDocumentOptions JsonOptions()
    {
        // Shared by tables and levels: comments are skipped and a trailing comma before a closing
        // bracket or brace is accepted, so hand-edited files parse.
        return new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
    }

    // The value as a table gives it: whole numbers as int (long when too big), other numbers as
    // double, text, booleans, and arrays of these.
    private static object ToValue(JsonElement value)
    {
        // An integer is told apart by its raw text, not by its value: 3 becomes int and 3000000000
        // becomes long, while 3.0 and 1e3 stay double although they are whole. An integer literal
        // beyond long's range falls through to double.
        switch (value.ValueKind)
        {
            case JsonValueKind.Number:
                string text = value.GetRawText();
                int intValue;
                long longValue;
                if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
                {
                    if (value.TryGetInt32(out intValue)) return intValue;
                    if (value.TryGetInt64(out longValue)) return longValue;
                }
                return value.GetDouble();
            case JsonValueKind.String:
                return value.GetString();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            // Arrays recurse, so a nested array becomes an object[] inside an object[]; an empty
            // array gives an empty object[].
            case JsonValueKind.Array:
                List<object> items = new List<object>();
                foreach (JsonElement item in value.EnumerateArray())
                {
                    items.Add(ToValue(item));
                }
                return items.ToArray();
            // A null keeps its column in the map with a null value instead of leaving the column
            // out.
            case JsonValueKind.Null:
                return null;
        }
        // Objects, and any other kind left over, are rejected with their raw JSON in the message.
        throw new Exception("unsupported value: " + value.GetRawText());
    }

    private static string ExportPath(string fileName)
    {
        // Every export lands flat in the export folder; callers pass the bare name and
        // DATA_EXTENSION is added here.
        return Path.Combine(_exportDir, fileName + GameDataManager.DATA_EXTENSION);
    }

    #endregion

    #region Levels

    // data/levels/<scene>.json:
    //   "map": rows of the board, one string per i, one character per j:
    //          '.' floor, 'o' low cover (busy, shot and jumped over), '#' wall (busy), ' ' no cell;
    //   "units": placed units {id, data (UnitsDB id), level, team, cell [i, j], direction,
    //          quest_object, creep_group, ai (Brain.BehaviorType), deck (optional, else the unit's own)};
    //   "spawners": {quest_object, team, player, on_start, units_quest_object, count, ai,
    //          cells [[i, j, direction]...], units [{data, level, weight}...]}, their ids are their places;
    //   "trigger_zones": {quest_object, last_step, cells [[i, j]...]};
    //   "global_parameters": {name: starting value...}, their indexes are their places (an arena counts its
    //          waves in "ArenaWave");
    //   "events": quest events {name, text, objective, challenge, active, infinite, reusable,
    //          conditions [{type, <parameter>...}], effects [{type, delay, <parameter>...}]}, where a
    //          parameter is named after the class's KEY_ constant (KEY_QUEST_OBJECT_ID: quest_object_id)
    //          and event_id may name an event.
    private static void ExportLevel(string levelFile)
    {
        // The scene name is the file name without .json; both outputs are named after it, the
        // quest events with FILENAME_QUEST_EVENTS_SUFFIX added.
        string scene = Path.GetFileNameWithoutExtension(levelFile);
        using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(levelFile), JsonOptions()))
        {
            JsonElement root = document.RootElement;
            LevelData level = new LevelData(false);
            // The map is read first: units, spawners and trigger zones look their cells up on it
            // through Cell, which fails on any position without a cell.
            ReadMap(level, root.GetProperty("map"));
            ReadUnits(level, root);
            ReadSpawners(level, root);
            ReadTriggerZones(level, root);

            // Created only after the level is complete. Global parameters go in before the events.
            QuestEventManager quests = new QuestEventManager(null, level);
            ReadGlobalParameters(quests, root);
            ReadEvents(quests, root);

            // Both files are written before any check runs, so a level that fails its check below
            // still leaves the new files on disk while the run ends with code 1.
            using (FileStream stream = File.Create(ExportPath(scene)))
            {
                level.Save(stream);
            }
            using (FileStream stream = File.Create(ExportPath(scene + GameDataManager.FILENAME_QUEST_EVENTS_SUFFIX)))
            {
                quests.Save(stream);
            }

            // Round trip: a new level is loaded from the file just written, and a new quest
            // manager from the events file. The counts printed below and the error check therefore
            // come from what the game will read, not from the objects built above.
            LevelData check = new LevelData(true);
            using (FileStream stream = File.OpenRead(ExportPath(scene)))
            {
                check.Load(stream);
            }
            QuestEventManager checkQuests = new QuestEventManager(null, check);
            // The loaded level is pointed at its quest manager before the events are read into it.
            check.questEventManager = checkQuests;
            using (FileStream stream = File.OpenRead(ExportPath(scene + GameDataManager.FILENAME_QUEST_EVENTS_SUFFIX)))
            {
                checkQuests.Load(stream);
            }
            checkQuests.CheckForPossibleErrors();

            Console.WriteLine("levels/" + scene + ": " + check.units.Count + " units, " + check.spawners.Count + " spawners, " +
                check.triggerZones.Count + " trigger zones, " + checkQuests.GetEvents().Count + " quest events -> " +
                scene + GameDataManager.DATA_EXTENSION + ", " + scene + GameDataManager.FILENAME_QUEST_EVENTS_SUFFIX +
                GameDataManager.DATA_EXTENSION);
        }
    }

    /// <summary>
    /// Rows may differ in length: the board is as wide as the longest row, and a shorter row just
    /// has no cells past its end, as with a space. The rows "#.." and ".o" build a 2 by 3 map with
    /// five cells, where (1, 2) has none.
    /// </summary>
    private static void ReadMap(LevelData level, JsonElement map)
    {
        List<string> rows = new List<string>();
        int width = 0;
        foreach (JsonElement row in map.EnumerateArray())
        {
            // A row that is not a JSON string makes GetString throw.
            rows.Add(row.GetString());
            width = Math.Max(width, rows[rows.Count - 1].Length);
        }

        level.map.Build(rows.Count, width);
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < rows[i].Length; j++)
            {
                char kind = rows[i][j];
                // A space leaves no CellData at that position, so a unit, spawner cell or zone
                // cell placed there fails in Cell.
                if (kind == ' ')
                {
                    continue;
                }
                CellData cell = new CellData { i = i, j = j };
                switch (kind)
                {
                    // '.' is open ground, shootable and jumpable; 'o' is permanently busy yet
                    // still shootable and jumpable; '#' only gets the busy flags.
                    case '.':
                        cell.isShootable = true;
                        cell.canJumpOver = true;
                        break;
                    case 'o':
                        cell.alwaysBusy = true;
                        cell.isBusy = true;
                        cell.isShootable = true;
                        cell.canJumpOver = true;
                        break;
                    case '#':
                        cell.alwaysBusy = true;
                        cell.isBusy = true;
                        break;
                    default:
                        // Any other character stops the export, naming the character, its row i
                        // and its column j.
                        throw new Exception("map: unknown cell '" + kind + "' at " + i + ", " + j);
                }
                level.map.AddCellData(cell);
            }
        }
    }

    private static void ReadUnits(LevelData level, JsonElement root)
    {
        foreach (JsonElement u in Items(root, "units"))
        {
            // The data id must exist in the UnitsDB that ReadBack filled. A unit without "data"
            // looks up id 0.
            int dataId = Int(u, "data", 0);
            UnitData data = UnitsDB.Get(dataId);
            if (data == null)
            {
                throw new Exception("unit " + Int(u, "id", 0) + ": no unit data " + dataId);
            }
            // Defaults: quest object 0, id 0, level 1, team 0 and the deck DECK_FROM_LIST_ID. The
            // "cell" property is required, because GetProperty throws when it is missing.
            ServerUnit unit = new ServerUnit(Int(u, "quest_object", 0), Int(u, "id", 0), data, Int(u, "level", 1), level,
                Int(u, "team", 0), Int(u, "deck", ServerUnit.DECK_FROM_LIST_ID));
            unit.creepGroup = Int(u, "creep_group", 0);
            unit.aiBehavior = EnumValue<Brain.BehaviorType>(u, "ai", Brain.BehaviorType.Default);
            unit.SetCell(Cell(level, u.GetProperty("cell")));
            unit.SetDirection(EnumValue<ServerUnit.Direction>(u, "direction", ServerUnit.Direction.Up));
            // Ids must be unique within the level, and the check runs after the unit is built but
            // before AddUnit. Two units that both leave out "id" both get 0, so the second one
            // fails here.
            if (level.FindUnit(unit.id) != null)
            {
                throw new Exception("unit " + unit.id + " is placed twice");
            }
            level.AddUnit(unit);
        }
    }

    private static void ReadSpawners(LevelData level, JsonElement root)
    {
        foreach (JsonElement s in Items(root, "spawners"))
        {
            // A spawner's id is its index: level.spawners.Count before the add, so the first
            // spawner gets 0 and the second 1. Defaults differ from units: team 1, count 0,
            // neither on start nor the player's.
            SpawnerData spawner = new SpawnerData(level.spawners.Count, Int(s, "team", 1), Int(s, "units_quest_object", 0),
                Int(s, "count", 0), Bool(s, "on_start", false), Bool(s, "player", false), Int(s, "quest_object", 0),
                EnumValue<Brain.BehaviorType>(s, "ai", Brain.BehaviorType.Default));
            foreach (JsonElement c in Items(s, "cells"))
            {
                spawner.cells.Add(Cell(level, c));
                // A cell is [i, j] or [i, j, direction]. The direction must be a JSON string and
                // is matched to ServerUnit.Direction by name, ignoring case; without it Up is
                // used. Directions thus stay index for index with cells.
                spawner.directions.Add(c.GetArrayLength() > 2
                    ? (ServerUnit.Direction) Enum.Parse(typeof(ServerUnit.Direction), c[2].GetString(), true)
                    : ServerUnit.Direction.Up);
            }
            foreach (JsonElement u in Items(s, "units"))
            {
                // Unit data is only checked to exist here. The id, its level (default 0) and its
                // weight (default 1) go into three parallel lists at the same index.
                int dataId = Int(u, "data", 0);
                if (UnitsDB.Get(dataId) == null)
                {
                    throw new Exception("spawner " + spawner.id + ": no unit data " + dataId);
                }
                spawner.units.Add(dataId);
                spawner.unitsLevel.Add(Int(u, "level", 0));
                spawner.unitsWeight.Add(Int(u, "weight", 1));
            }
            level.spawners.Add(spawner);
        }
    }

    private static void ReadTriggerZones(LevelData level, JsonElement root)
    {
        foreach (JsonElement z in Items(root, "trigger_zones"))
        {
            // Zones have no id of their own. A zone without a "cells" property gets no cells.
            TriggerZoneData zone = new TriggerZoneData(Int(z, "quest_object", 0), Bool(z, "last_step", false));
            foreach (JsonElement c in Items(z, "cells"))
            {
                zone.cells.Add(Cell(level, c));
            }
            level.triggerZones.Add(zone);
        }
    }

    private static void ReadGlobalParameters(QuestEventManager quests, JsonElement root)
    {
        JsonElement parameters;
        // Optional: a level without global_parameters adds none.
        if (!root.TryGetProperty("global_parameters", out parameters))
        {
            return;
        }
        // Names and starting values go into two parallel lists in the object's order, so a
        // parameter's index is its position: {"ArenaWave": 0, "Boss": 1} makes ArenaWave index 0
        // and Boss index 1. Each value must be a whole number within int range.
        foreach (JsonProperty p in parameters.EnumerateObject())
        {
            quests.GetGlobalParameterNames().Add(p.Name);
            quests.GetGlobalParameters().Add(p.Value.GetInt32());
        }
    }

    private static void ReadEvents(QuestEventManager quests, JsonElement root)
    {
        // Names are collected in a first pass, so an effect can name an event that comes later in
        // the list. An event's id below is its position, which matches the index of its name here;
        // with duplicate names, a reference finds the first one.
        List<string> names = new List<string>();
        foreach (JsonElement e in Items(root, "events"))
        {
            names.Add(e.GetProperty("name").GetString());
        }

        // Parameter names come from the KEY_ constants of the two classes, built once per level.
        Dictionary<string, int> conditionKeys = GetKeys(typeof(QuestCondition));
        Dictionary<string, int> effectKeys = GetKeys(typeof(QuestEffect));

        foreach (JsonElement e in Items(root, "events"))
        {
            QuestEvent questEvent = new QuestEvent(e.GetProperty("name").GetString(), quests.GetEvents().Count, null);
            questEvent.SetTextId(Text(e, "text", string.Empty));
            questEvent.isShowAsObjective = Bool(e, "objective", false);
            questEvent.challengeId = Int(e, "challenge", 0);
            questEvent.isInfinite = Bool(e, "infinite", false);
            questEvent.isReusable = Bool(e, "reusable", false);
            // Only "active" defaults to true; every other flag defaults to false and challenge to
            // 0.
            questEvent.isActive = Bool(e, "active", true);

            foreach (JsonElement c in Items(e, "conditions"))
            {
                QuestCondition condition = new QuestCondition();
                // A missing type gives None. A type may be a name in any case, or its number as a
                // JSON integer.
                condition.type = EnumValue<QuestCondition.Type>(c, "type", QuestCondition.Type.None);
                foreach (JsonProperty p in c.EnumerateObject())
                {
                    if (p.Name == "type")
                    {
                        continue;
                    }
                    // Key is looked up first, so "operation" must itself match a KEY_ constant.
                    // Its value is a QuestCondition.Operation name or number, stored as its int;
                    // every other parameter must be a JSON integer. An unknown name stops the
                    // export with the event's name.
                    condition.parameters[Key(conditionKeys, p.Name, questEvent.name)] = p.Name == "operation"
                        ? (int) Enum.Parse(typeof(QuestCondition.Operation), ScalarText(p.Value), true)
                        : p.Value.GetInt32();
                }
                questEvent.AddCondition(condition);
            }

            foreach (JsonElement f in Items(e, "effects"))
            {
                QuestEffect effect = new QuestEffect();
                effect.type = EnumValue<QuestEffect.Type>(f, "type", QuestEffect.Type.None);
                foreach (JsonProperty p in f.EnumerateObject())
                {
                    if (p.Name == "type")
                    {
                        continue;
                    }
                    // Delay is not a keyed parameter: it goes through SetDelay as a float and may
                    // be fractional, e.g. 1.5.
                    if (p.Name == "delay")
                    {
                        effect.SetDelay((float) p.Value.GetDouble());
                        continue;
                    }
                    int key = Key(effectKeys, p.Name, questEvent.name);
                    // Only an event_id given as a string is turned into an event index. With
                    // events named "start" and "boss", the string "boss" stores 1, while an
                    // event_id given as a number is stored unchanged, like any other key.
                    if (p.Value.ValueKind == JsonValueKind.String && key == QuestEffect.KEY_EVENT_ID)
                    {
                        int index = names.IndexOf(p.Value.GetString());
                        if (index < 0)
                        {
                            throw new Exception("quest event " + questEvent.name + ": no event named " + p.Value.GetString());
                        }
                        effect.parameters[key] = index;
                    }
                    else
                    {
                        // Other strings are kept as strings and numbers must fit in int, so an
                        // effect's parameters hold a mix of int and string values.
                        effect.parameters[key] = p.Value.ValueKind == JsonValueKind.String
                            ? (object) p.Value.GetString()
                            : p.Value.GetInt32();
                    }
                }
                questEvent.AddEffect(effect);
            }

            quests.AddEvent(questEvent);
        }
    }

    /// <summary>
    /// Takes only public static int constants named KEY_..., drops the prefix and lower-cases the
    /// rest: KEY_QUEST_OBJECT_ID becomes quest_object_id. Readonly fields are not literals and are
    /// skipped. Without FlattenHierarchy, constants declared on a base type are not included.
    /// </summary>
    private static Dictionary<string, int> GetKeys(Type type)
    {
        Dictionary<string, int> keys = new Dictionary<string, int>();
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            if (field.IsLiteral && field.Name.StartsWith("KEY_") && field.FieldType == typeof(int))
            {
                keys[field.Name.Substring(4).ToLowerInvariant()] = (int) field.GetRawConstantValue();
            }
        }
        return keys;
    }

    /// <summary>
    /// Matching is exact, so parameter names in the JSON must be written in lower case, as the
    /// constants are turned into.
    /// </summary>
    private static int Key(Dictionary<string, int> keys, string name, string eventName)
    {
        int key;
        if (!keys.TryGetValue(name, out key))
        {
            throw new Exception("quest event " + eventName + ": unknown parameter " + name);
        }
        return key;
    }

    /// <summary>
    /// Reads the first two items as i and j, which must be integers; further items are left to the
    /// caller, as spawners do with the direction. The position must have a cell on the map ReadMap
    /// built.
    /// </summary>
    private static CellData Cell(LevelData level, JsonElement position)
    {
        int i = position[0].GetInt32();
        int j = position[1].GetInt32();
        CellData cell = level.map.GetCellData(i, j);
        if (cell == null)
        {
            throw new Exception("no cell " + i + ", " + j + " on the map");
        }
        return cell;
    }

    /// <summary>
    /// A missing property yields nothing, which makes every list in a level optional; a present
    /// property that is not an array throws once enumeration starts. As an iterator it reads
    /// nothing until enumerated, and ReadEvents enumerates the events twice.
    /// </summary>
    private static IEnumerable<JsonElement> Items(JsonElement element, string name)
    {
        JsonElement items;
        if (element.TryGetProperty(name, out items))
        {
            foreach (JsonElement item in items.EnumerateArray())
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Only a missing property falls back to the default. A present value must be a JSON number
    /// within int range; an explicit null throws.
    /// </summary>
    private static int Int(JsonElement element, string name, int defaultValue)
    {
        JsonElement value;
        return element.TryGetProperty(name, out value) ? value.GetInt32() : defaultValue;
    }

    /// <summary>
    /// Accepts only JSON true or false; 0, 1 or strings throw.
    /// </summary>
    private static bool Bool(JsonElement element, string name, bool defaultValue)
    {
        JsonElement value;
        return element.TryGetProperty(name, out value) ? value.GetBoolean() : defaultValue;
    }

    /// <summary>
    /// An explicit JSON null gives null rather than the default.
    /// </summary>
    private static string Text(JsonElement element, string name, string defaultValue)
    {
        JsonElement value;
        return element.TryGetProperty(name, out value) ? value.GetString() : defaultValue;
    }

    /// <summary>
    /// Names are matched ignoring case. A number is turned into its invariant text first, so 2
    /// parses as the value 2 even when no member has it.
    /// </summary>
    private static T EnumValue<T>(JsonElement element, string name, T defaultValue) where T : struct
    {
        JsonElement value;
        if (!element.TryGetProperty(name, out value))
        {
            return defaultValue;
        }
        return (T) Enum.Parse(typeof(T), ScalarText(value), true);
    }

    /// <summary>
    /// Strings pass as they are; anything else must be an int, written in the invariant culture so
    /// a negative number keeps a plain minus sign.
    /// </summary>
    private static string ScalarText(JsonElement value)
    {
        return value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : value.GetInt32().ToString(CultureInfo.InvariantCulture);
    }

    #endregion
}
