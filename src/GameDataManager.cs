/*
 * Loads the game's binary data tables and translation dictionaries, preferring files downloaded
 * into persistent storage over the bundled ones under DATA_FOLDER. CheckDataIsLoaded runs the
 * whole load once, reading each table through LoadData, ReadFile and OpenDataStream, and ReadFile
 * records an MD5 hash of every file it reads in dataHashes. SaveData unpacks downloaded zip
 * payloads into persistent files and clears the loaded flag, so the next CheckDataIsLoaded reloads
 * from them. If loading throws, all persistent files are deleted and the load is retried once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using SelroVan.GameData;

public static class GameDataManager
{
    public const string DATA_FOLDER = "/Export/";
    public const string DATA_EXTENSION = ".bytes";
    public const string FILENAME_QUEST_EVENTS_SUFFIX = "_events";
    
    /// <summary>
    /// Set at the start of a load and cleared by SaveData; while it is set, CheckDataIsLoaded
    /// returns at once.
    /// </summary>
    private static bool _dataIsLoaded = false;
    /// <summary>
    /// Limits the catch block to a single retry, so a retry that fails again does not recurse.
    /// </summary>
    private static bool _reloadingAfterException = false;
    /// <summary>
    /// Maps a file name to the MD5 of the bytes last read for it; cleared at the start of each full
    /// load and updated by every later ReadFile call.
    /// </summary>
    private static readonly Dictionary<string, byte[]> dataHashes =
                                new Dictionary<string, byte[]>();

    public static void CheckDataIsLoaded()
    {
        if (_dataIsLoaded)
            return;

        try
        {
            // Set before loading, so a nested call returns at once; if the retry also fails, the
            // flag stays set.
            _dataIsLoaded = true;
            dataHashes.Clear();

            // Languages load first because LoadTranslations iterates them and looks up language
            // data by name.
            LoadData(AbstractDB<LanguagesDB, LanguageData>.Instance());
            LoadTranslations();

            LoadData(new GameParameters());
            LoadData(AbstractDB<PvpGroupsDB, PvpGroupData>.Instance());
            LoadData(AbstractDB<BuffsDB, BuffData>.Instance());
            LoadData(AbstractDB<UpgradesDB, UpgradeData>.Instance());
            LoadData(AbstractDB<UpgradeSlotsDB, UpgradeSlotData>.Instance());
            LoadData(AbstractDB<CraftChancesDB, CraftChanceData>.Instance());
            LoadData(AbstractDB<RewardsDB, RewardItemData>.Instance());
            LoadData(AbstractDB<DailyRewardsDB, DailyRewardData>.Instance());
            LoadData(AbstractDB<WeaponsVisualDB, WeaponVisualData>.Instance());
            LoadData(AbstractDB<ColorsDB, ColorData>.Instance());
            LoadData(AbstractDB<MissionsDB, MissionData>.Instance());
            LoadData(AbstractDB<CharactersDB, CharacterData>.Instance());
            LoadData(AbstractDB<ChallengesDB, ChallengeData>.Instance());
            LoadData(AbstractDB<LevelExperienceDB, LevelExperienceData>.Instance());
            LoadData(AbstractDB<InappsDB, InappData>.Instance());
            LoadData(AbstractDB<WeaponsDB, WeaponData>.Instance());
            LoadData(new UnitsDB());
            LoadData(new CardsDB());
            LoadData(new DecksDB());
            LoadData(AbstractDB<AchievementsDB, Achievement>.Instance());
            LoadData(AbstractDB<AchievementsByStoreDB, AchievementByStore>.Instance());
            LoadData(AbstractDB<SuggestionsDB, Suggestion>.Instance());
            LoadData(AbstractDB<RevolverSuggestionsDB, RevolverSuggestion>.Instance());
            LoadData(AbstractDB<AIDataDB, AIData>.Instance());
            LoadData(AbstractDB<CoolDownDB, CoolDownData>.Instance());
			LoadData(AbstractDB<CraftGroupsDB, CraftGroupData>.Instance());

            // Called only after every table above has been loaded.
            CardsDB.Link();
        }
        catch (Exception e)
        {
            // On the first failure the flag is cleared, all persistent files are deleted and the
            // whole load runs again. The retry sees _reloadingAfterException set, so if it fails
            // too it only logs. The original exception is logged in either case.
            if (!_reloadingAfterException)
            {
                _dataIsLoaded = false;
                _reloadingAfterException = true;
                Utils.DeleteAllPersistentFiles();
                CheckDataIsLoaded();
                _reloadingAfterException = false;
            }

            Log.Debug("Exception on loading data: " + e);
        }
    }

    private static void LoadTranslations()
    {
        // Each language file is read only for the side effect in ReadFile, which records its hash
        // in dataHashes; the returned stream is not used.
        foreach (var language in AbstractDB<LanguagesDB, LanguageData>.Iterator())
        {
            MemoryStream stream = ReadFile(language.name);
            if (stream == null)
                continue;
        }

        // The stored choice wins, with the platform default used when nothing has been stored.
        string selectedLanguage = PlayerPrefs.GetString("selected_language", LocalizationUtils.GetDefaultLanguageName());
        string defaultLanguageName = LocalizationUtils.GetDefaultLanguageName();
        // When the default language counts as new and this has not run before, the selection
        // switches to it once. Storing auto_language as 1 keeps later runs from overriding the
        // player's choice again.
        if (LocalizationUtils.IsNewLang(defaultLanguageName) &&
            PlayerPrefs.GetInt("auto_language", 0) != 1)
        {
            if (!defaultLanguageName.Equals(selectedLanguage))
            {
                selectedLanguage = LocalizationUtils.GetDefaultLanguageName();
            }
            PlayerPrefs.SetInt("auto_language", 1);
        }

        // If the chosen language cannot be applied, falls back to DEFAULT_LANGUAGE.
        if (!SetCurrentLanguage(selectedLanguage))
            SetCurrentLanguage(LocalizationUtils.DEFAULT_LANGUAGE);
    }

    public static bool SetCurrentLanguage(string langName)
    {
        // Returns false and changes nothing when the name is empty, when the language or its file
        // is unknown, or when the default language's dictionary cannot be read.
        if (String.IsNullOrEmpty(langName))
            return false;

        var langDict = GetLanguageDictionary(langName);
        if (langDict == null)
            return false;

        var engLangDict = GetLanguageDictionary(LocalizationUtils.DEFAULT_LANGUAGE);
        if (engLangDict == null)
            return false;

        // Example: if only the default dictionary has the key "ok", the chosen dictionary gains
        // that key with the default text, while keys it already has keep their own translation.
        foreach (var item in engLangDict)
        { //merging dictionaries: some keys could be present in eng but be missed in other
            if (!langDict.ContainsKey(item.Key))
                langDict[item.Key] = item.Value;
        }
        Localization.Set(LanguagesDB.GetLanguageData(langName).name, langDict);
        
        // Saved only on success, so a failed call leaves the previous selection in place.
        PlayerPrefs.SetString("selected_language", langName);
        return true;
    }

    private static Dictionary<string, string> GetLanguageDictionary(string langName)
    {
        var langData = LanguagesDB.GetLanguageData(langName);
        if (langData == null)
            return null;

        // Each call rereads the file, which also refreshes its entry in dataHashes.
        MemoryStream stream = ReadFile(langData.name);
        if (stream == null)
            return null;

        var reader = new ByteReader(stream.ToArray());
        return reader.ReadDictionary();
    }

    /// <summary>
    /// Copies the whole data stream into memory in 4048-byte chunks, closes the source, hashes the
    /// bytes and rewinds the copy so callers read from the start. Returns null when no stream can
    /// be opened.
    /// </summary>
    private static MemoryStream ReadFile(string fileName)
    {
        Stream stream = OpenDataStream(fileName);
        if (stream == null)
            return null;

        byte[] buffer = new byte[4048];
        MemoryStream ms = new MemoryStream();
        int readed;
        while ((readed = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            ms.Write(buffer, 0, readed);
        }
        stream.Close();
        dataHashes[fileName] = GameUtils.CalculateMD5Hash(ms.ToArray());
        ms.Position = 0;
        return ms;
    }

    public static void LoadData(IDatabase db)
    {
        // Cleared first, so reloading a table replaces its contents instead of adding to them.
        db.Clear();
        var stream = ReadFile(db.GetFileName());
        db.Load(stream);
        stream.Close();
    }

    private static Stream OpenDataStream(string fileName)
    {
        // A downloaded copy in persistent storage, saved with the DATA_EXTENSION suffix, takes
        // precedence.
        Stream stream = Utils.OpenPersistentFileInput(fileName + DATA_EXTENSION);
        if (stream != null)
        {
            UnityEngine.Debug.Log("Loading downloaded data: " + fileName);
            return stream;
        }

        // Otherwise the bundled data under DATA_FOLDER is used; on this path the extension is not
        // appended.
        return Utils.LoadBinary(DATA_FOLDER + fileName);
    }

    /// <summary>
    /// Each value is a zip archive whose first entry is written to persistent storage under the key
    /// plus DATA_EXTENSION; null values are skipped.
    /// </summary>
    public static void SaveData(Dictionary<string, byte[]> dataBytes)
    {
        if (dataBytes == null)
            return;

        foreach (var pair in dataBytes)
        {
            if (pair.Value == null)
                continue;

            MemoryStream stream = new MemoryStream(pair.Value);
            var zip = new ZipInputStream(stream);
            try
            {
                // Only the first entry is positioned and copied. An archive that fails here is
                // logged and skipped without writing a file.
                zip.GetNextEntry();
            }
            catch (Exception e)
            {
                Log.Error(e);
                continue;
            }
            Stream writer = Utils.OpenPersistentFileOutput(pair.Key + DATA_EXTENSION);
            Utils.CopyStream(zip, writer);
            zip.Close();

            // Writing any file forces the next CheckDataIsLoaded to reload, and that load picks up
            // the new file.
            _dataIsLoaded = false;
        }
    }

    public static Dictionary<string, byte[]> GetDataHashes()
    {
        // Returns the field itself rather than a copy, so the result changes as more files are
        // read.
        return dataHashes;
    }

    public static void DeleteSavedData(IDatabase db)
    {
        // With the downloaded file removed, the next load of this table falls back to the bundled
        // copy.
        Utils.DeletePersistentFile(db.GetFileName() + DATA_EXTENSION);
    }
}
