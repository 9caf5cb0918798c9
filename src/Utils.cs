/*
 * Static helpers for the game: placing and searching objects in the transform tree, angle math for
 * facing and attack sides, and reading and writing files in the persistent data folder, including
 * the saved account. They also cover tutorial completion marks, cash and number formatting,
 * queries over the game databases and quest events, and small runtime coroutines. The tutorial
 * marks and account saving share ServerRequest.account: when it exists, marks go into its prefs
 * bytes and the whole account is written to disk; otherwise PlayerPrefs hold them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using SelroVan.QuestEvents;

public static class Utils
{
    /// <summary>
    /// Relative to the persistent data folder; SaveAccount writes a .tmp file beside it, and
    /// LoadAccount copies an unreadable one to a .bad file.
    /// </summary>
    private const string ACCOUNT_FILE_NAME = "account.bytes";
    private const string TUTORIAL_KEY_PREFIX = "tutorial_";

    // the step that closes the first-run tutorial: the cards step of the tutorial mission's victory screen
    private const string LAST_TUTORIAL_ID = "VictoryScreen:Cards";

    // credits, parts, revive runes, craft runes (boosters are named by word)
    private static readonly string[] CASH_ICONS = { "¾", "§", "‰", "†" };
    /// <summary>
    /// The index just past the icon table; any cashIndex beyond it prints the bare number.
    /// </summary>
    private const int BOOSTERS_CASH_INDEX = 4;

    #region scene, transforms and objects

    public static void ParentTo(this GameObject obj, Transform parent)
    {
        if (obj == null)
        {
            return;
        }

        Transform t = obj.transform;
        // With worldPositionStays false the local values are kept, and the next two lines then
        // snap the object to the parent's origin with no local rotation; local scale is left as it
        // was.
        t.SetParent(parent, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Unlike the GameObject version, the clone is left inactive by default.
    /// </summary>
    public static T InstatiateAndParent<T>(T prefab, Transform parent, bool active = false) where T : Component
    {
        if (prefab == null)
        {
            return null;
        }

        T instance = (T)UnityEngine.Object.Instantiate(prefab);
        ParentTo(instance.gameObject, parent);
        instance.gameObject.SetActive(active);
        return instance;
    }

    public static GameObject InstatiateAndParentGO(this GameObject prefab, Transform parent, bool active = true)
    {
        if (prefab == null)
        {
            return null;
        }

        GameObject instance = (GameObject)UnityEngine.Object.Instantiate(prefab);
        ParentTo(instance, parent);
        instance.SetActive(active);
        return instance;
    }

    /// <summary>
    /// Depth-first: the root itself, then each child's whole subtree in child order, so a deep
    /// match in an early child beats a shallow one in a later child. Inactive objects are searched
    /// too.
    /// </summary>
    public static T GetComponentInChildren<T>(Transform root) where T : Component
    {
        if (root == null)
        {
            return null;
        }

        T component = root.GetComponent<T>();
        if (component != null)
        {
            return component;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            component = GetComponentInChildren<T>(root.GetChild(i));
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }

    public static List<T> GetComponentsInChildren<T>(Transform root) where T : Component
    {
        List<T> result = new List<T>();
        if (root != null)
        {
            // Includes the root itself and inactive descendants; a null root gives an empty list.
            result.AddRange(root.GetComponentsInChildren<T>(true));
        }
        return result;
    }

    public static Transform FindChildRecursively(Transform root, string name)
    {
        if (root == null)
        {
            return null;
        }

        // Depth-first in child order, with the root itself excluded; when names repeat, the first
        // match in that order is returned.
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child.name == name)
            {
                return child;
            }

            Transform found = FindChildRecursively(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static void DestroyChildren(Transform root)
    {
        if (root == null)
        {
            return;
        }

        // Goes backwards so indices stay valid. Destroy takes effect at the end of the frame, so
        // the children still count until then.
        for (int i = root.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(root.GetChild(i).gameObject);
        }
    }

    public static void SetLayerRecursively(GameObject obj, int layer)
    {
        if (obj == null)
        {
            return;
        }

        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    public static void PrewarmObject(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        // Turning the object on and straight back runs its activation once. For an object that is
        // already active, both calls change nothing.
        bool wasActive = obj.activeSelf;
        obj.SetActive(true);
        obj.SetActive(wasActive);
    }

    public static void ScrollToChild(UIScrollView scrollView, Transform child)
    {
        if (child == null)
        {
            return;
        }
        UIUtils.CenterScrollViewOnObject(scrollView, child.gameObject);
    }

    public static Vector3 ScreenPointToWorld(Vector2 screenPoint, Camera camera)
    {
        if (camera == null)
        {
            return Vector3.zero;
        }

        // Casts from the camera through the point onto the y = 0 ground plane. A ray that never
        // meets the plane, because it points away or runs parallel, returns the ray's origin
        // instead.
        Ray ray = camera.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
        Plane ground = new Plane(Vector3.up, Vector3.zero);
        float distance;
        if (ground.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }
        return ray.origin;
    }

    #endregion

    #region angles and directions

    public static float ClampAngle(float angle)
    {
        // Wraps the angle into [0, 360): -90 gives 270 and 450 gives 90. C#'s % keeps the sign of
        // the dividend, which is why negatives need the correction.
        angle %= 360f;
        if (angle < 0f)
        {
            angle += 360f;
        }
        return angle;
    }

    public static float ConvertDamageSideToAngle(int damageSide)
    {
        // Sides 0 to 3, as returned by GetDamageSide, map to 0, 90, 180 and 270 degrees.
        return ClampAngle(damageSide * 90f);
    }

    public static float ConverAttackAngleForCamera(float attackAngle)
    {
        return ClampAngle(attackAngle);
    }

    public static float NormalizeAttackAngleForAnimation(float attackAngle)
    {
        // Angles of 90 or more in either direction map to 1 or -1; 45 gives 0.5.
        return Mathf.Clamp(attackAngle / 90f, -1f, 1f);
    }

    public static Quaternion GetRotation(Transform transform, Vector3 position)
    {
        if (transform == null)
        {
            return Quaternion.identity;
        }

        Vector3 direction = position - transform.position;
        Vector3 euler = transform.rotation.eulerAngles;
        // A target straight above or below, or at the same spot, has no heading, so the current
        // rotation is kept.
        if (Mathf.Abs(direction.x) < 0.0001f && Mathf.Abs(direction.z) < 0.0001f)
        {
            return transform.rotation;
        }

        // Only yaw changes; the transform's pitch and roll are kept.
        euler.y = YawOf(direction);
        return Quaternion.Euler(euler);
    }

    public static void SetDirection(ref Quaternion rotation, ServerUnit.Direction direction)
    {
        Vector3 euler = rotation.eulerAngles;
        euler.y = DirectionToAngle(direction);
        rotation = Quaternion.Euler(euler);
    }

    private static float DirectionToAngle(ServerUnit.Direction direction)
    {
        switch (direction)
        {
            case ServerUnit.Direction.Right:
                return 90f;
            case ServerUnit.Direction.Down:
                return 180f;
            case ServerUnit.Direction.Left:
                return 270f;
            default:
                return 0f;
        }
    }

    // heading of a direction on the ground: 0 along +z, 90 along +x
    private static float YawOf(Vector3 direction)
    {
        // Atan2(x, z) measures the angle from +z; (0,0,-1) gives 180, and (-1,0,0) gives -90,
        // which is wrapped to 270.
        return ClampAngle((float)(Math.Atan2(direction.x, direction.z) * 180.0 / Math.PI));
    }

    // signed turn (-180..180) from the heading of forward to the heading of direction
    private static float SignedYawBetween(Vector3 forward, Vector3 direction)
    {
        float angle = ClampAngle(YawOf(direction) - YawOf(forward));
        // A forward heading of 350 and a direction heading of 10 give ClampAngle(-340) = 20;
        // swapping them gives 340, which becomes -20.
        return angle > 180f ? angle - 360f : angle;
    }

    public static float GetAttackAngle(Unit attacker, Unit target)
    {
        if (attacker == null || target == null)
        {
            return 0f;
        }

        Transform attackerTransform = attacker.GetTransform();
        // Positive when the target lies to the attacker's right.
        return SignedYawBetween(attackerTransform.forward, target.GetTransform().position - attackerTransform.position);
    }

    public static int GetDamageSide(Unit damager, Unit target)
    {
        if (damager == null || target == null)
        {
            return 0;
        }

        Transform targetTransform = target.GetTransform();
        float angle = SignedYawBetween(targetTransform.forward, damager.GetTransform().position - targetTransform.position);
        // Within 45 degrees of the target's facing is side 0, 135 or more is side 2, and otherwise
        // a damager on the target's right gives 1 and on its left gives 3. Exactly 45 counts as 0
        // and exactly 135 as 2.
        if (Mathf.Abs(angle) <= 45f)
        {
            return 0;
        }
        if (Mathf.Abs(angle) >= 135f)
        {
            return 2;
        }
        return angle > 0f ? 1 : 3;
    }

    public static Vector3 GetTargetDirection(Unit unit, Unit target)
    {
        if (unit == null || target == null)
        {
            return Vector3.zero;
        }

        Transform chest = unit.GetChestPoint();
        Vector3 from = chest != null ? chest.position : unit.GetTransform().position;
        // Measured from the chest point when the unit has one, else from its root position, to the
        // hit point the unit gives for the target.
        return unit.GetHitPointPosition(target) - from;
    }

    #endregion

    #region files kept on the device

    public static Stream OpenPersistentFileInput(string fileName)
    {
        string path = GetPersistentFilePath(fileName);
        if (!File.Exists(path))
        {
            // A missing file gives null rather than throwing, so callers must check for it.
            return null;
        }
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    public static Stream OpenPersistentFileOutput(string fileName)
    {
        string path = GetPersistentFilePath(fileName);
        // The folder is created first, so names that include subfolders work; FileMode.Create
        // truncates an existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
    }

    public static void DeletePersistentFile(string fileName)
    {
        string path = GetPersistentFilePath(fileName);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    public static void DeleteAllPersistentFiles()
    {
        string folder = Application.persistentDataPath;
        if (!Directory.Exists(folder))
        {
            return;
        }

        // Only files directly in the folder are deleted, not subfolders. A file that can't be
        // deleted is logged, and the rest are still deleted.
        foreach (string path in Directory.GetFiles(folder))
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException e)
            {
                Debug.LogError("Can't delete " + path + ": " + e.Message);
            }
        }
    }

    public static Stream LoadBinary(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        // Resources paths are relative, so a leading slash is dropped. The asset must load as a
        // TextAsset, such as a .bytes file.
        TextAsset asset = Resources.Load<TextAsset>(path.TrimStart('/'));
        if (asset == null)
        {
            return null;
        }
        // The stream over the asset's bytes is read-only.
        return new MemoryStream(asset.bytes, false);
    }

    public static void CopyStream(Stream from, Stream to)
    {
        byte[] buffer = new byte[4096];
        int read;
        // Copies in 4096-byte chunks until Read returns 0, then flushes and closes the
        // destination; the source stays open.
        while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
        {
            to.Write(buffer, 0, read);
        }
        to.Flush();
        to.Close();
    }

    public static AccountData LoadAccount()
    {
        // A fresh account is returned when there is no file or it can't be read, so callers never
        // get null.
        AccountData account = new AccountData();

        Stream stream = OpenPersistentFileInput(ACCOUNT_FILE_NAME);
        if (stream == null)
        {
            return account;
        }

        try
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                SelroVan.Utils.Serializer.Load(account, reader);
            }
        }
        catch (Exception e)
        {
            // keep the unreadable file aside rather than overwrite it with the next save
            Debug.LogError("Can't read the saved account: " + e);
            // The stream is closed before the file is copied to the .bad name, which replaces any
            // older copy.
            stream.Close();
            string path = GetPersistentFilePath(ACCOUNT_FILE_NAME);
            File.Copy(path, path + ".bad", true);
            account = new AccountData();
        }
        return account;
    }

    public static void SaveAccount()
    {
        AccountData account = ServerRequest.account;
        if (account == null)
        {
            return;
        }

        // written aside first, so a failed write leaves the last save whole
        string path = GetPersistentFilePath(ACCOUNT_FILE_NAME);
        string tempPath = path + ".tmp";
        using (Stream stream = OpenPersistentFileOutput(ACCOUNT_FILE_NAME + ".tmp"))
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            SelroVan.Utils.Serializer.Save(account, writer);
        }
        // The save is replaced only after the write above has finished without throwing.
        File.Copy(tempPath, path, true);
        File.Delete(tempPath);
    }

    private static string GetPersistentFilePath(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    #endregion

    #region tutorial marks

    // Completed tutorials are marked in the account's prefs (bit N for tutorial N), which the
    // game rules read too; without an account the mark is kept on the device only.

    public static bool IsTutorialCompleted(int tutorialIndex)
    {
        AccountData account = ServerRequest.account;
        if (account != null)
        {
            // With an account, GameUtils decides from the account's data, and the device key is
            // not consulted.
            return GameUtils.IsTutorialCompleted(account, tutorialIndex);
        }
        return PlayerPrefs.GetInt(TUTORIAL_KEY_PREFIX + tutorialIndex, 0) != 0;
    }

    public static void SetTutorialCompleted(int tutorialIndex)
    {
        if (tutorialIndex < 0)
        {
            return;
        }

        AccountData account = ServerRequest.account;
        if (account == null)
        {
            PlayerPrefs.SetInt(TUTORIAL_KEY_PREFIX + tutorialIndex, 1);
            PlayerPrefs.Save();
            return;
        }

        // Sets bit tutorialIndex % 8 of byte tutorialIndex / 8; tutorial 10 sets bit 2 of byte 1,
        // so prefs[1] |= 4.
        int byteIndex = tutorialIndex / 8;
        byte[] prefs = account.prefs ?? new byte[0];
        // Grows the array enough to hold that byte, keeping existing marks; a null prefs starts as
        // an empty array.
        if (prefs.Length <= byteIndex)
        {
            byte[] larger = new byte[byteIndex + 1];
            prefs.CopyTo(larger, 0);
            prefs = larger;
        }
        prefs[byteIndex] |= (byte)(1 << (tutorialIndex % 8));
        account.prefs = prefs;

        // Every new mark writes the whole account to disk.
        SaveAccount();
    }

    public static bool IsTutorialPhaseCompleted(int tutorialIndex, int phase)
    {
        // Phase marks are always kept on the device only, even when an account exists.
        return PlayerPrefs.GetInt(GetTutorialPhaseKey(tutorialIndex, phase), 0) != 0;
    }

    public static void SetTutorialPhaseCompleted(int tutorialIndex, int phase, bool completed)
    {
        PlayerPrefs.SetInt(GetTutorialPhaseKey(tutorialIndex, phase), completed ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool IsTutorialComplete(string tutorialId)
    {
        // Uses the same prefix as index keys, so id "3" reads the same key that
        // IsTutorialCompleted(3) reads when there is no account.
        return PlayerPrefs.GetInt(TUTORIAL_KEY_PREFIX + tutorialId, 0) != 0;
    }

    public static void SetTutorialComplete(string tutorialId, bool completed)
    {
        PlayerPrefs.SetInt(TUTORIAL_KEY_PREFIX + tutorialId, completed ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool IsTheLastTutorial(string tutorialId)
    {
        return tutorialId == LAST_TUTORIAL_ID;
    }

    private static string GetTutorialPhaseKey(int tutorialIndex, int phase)
    {
        // Tutorial 2, phase 1 gives tutorial_2_phase_1.
        return TUTORIAL_KEY_PREFIX + tutorialIndex + "_phase_" + phase;
    }

    #endregion

    #region game and text helpers

    public static string CashToString(int[] cash)
    {
        StringBuilder text = new StringBuilder();
        if (cash != null)
        {
            for (int i = 0; i < cash.Length; i++)
            {
                if (cash[i] == 0)
                {
                    continue;
                }
                if (text.Length > 0)
                {
                    text.Append(' ');
                }
                text.Append(CashToString(cash[i], i));
            }
        }
        // Zero amounts are skipped, so {5, 0, 3} gives the index 0 and index 2 amounts separated
        // by one space. When every amount is zero, or the array is null or empty, 0 with the first
        // icon is shown.
        return text.Length > 0 ? text.ToString() : CashToString(0, 0);
    }

    public static string CashToString(int amount, int cashIndex)
    {
        // Uses the icon for indices 0 to 3 and the booster word for 4; any other index, negatives
        // included, gives the bare number.
        if (cashIndex >= 0 && cashIndex < CASH_ICONS.Length)
        {
            return amount + " " + CASH_ICONS[cashIndex];
        }
        if (cashIndex == BOOSTERS_CASH_INDEX)
        {
            return amount + " " + Localization.Get("button_shop_boosters_cat");
        }
        return amount.ToString();
    }

    public static string NumeralToRoman(int number)
    {
        if (number <= 0 || number >= 4000)
        {
            return string.Empty;
        }

        // Greedy over the value pairs, including subtractive forms; 1994 gives M, CM, XC and IV,
        // which is MCMXCIV. Values outside 1 to 3999 give an empty string.
        int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        StringBuilder roman = new StringBuilder();
        for (int i = 0; i < values.Length; i++)
        {
            while (number >= values[i])
            {
                roman.Append(numerals[i]);
                number -= values[i];
            }
        }
        return roman.ToString();
    }

    public static string IntArrayToString(int[] values)
    {
        if (values == null)
        {
            return string.Empty;
        }

        StringBuilder text = new StringBuilder();
        for (int i = 0; i < values.Length; i++)
        {
            if (i > 0)
            {
                text.Append(',');
            }
            text.Append(values[i]);
        }
        return text.ToString();
    }

    public static int[] StringToIntArray(string text)
    {
        List<int> values = new List<int>();
        if (!string.IsNullOrEmpty(text))
        {
            foreach (string part in text.Split(','))
            {
                int value;
                // Pieces that don't parse are dropped, so "1, x,3" gives [1, 3] and ",," gives an
                // empty array.
                if (int.TryParse(part.Trim(), out value))
                {
                    values.Add(value);
                }
            }
        }
        return values.ToArray();
    }

    public static int FindLastMission(AccountData account)
    {
        if (account == null)
        {
            return 0;
        }

        int lastMission = 0;
        // Walks the whole chain in order and keeps the last available mission, so a gap earlier in
        // the chain doesn't end the search. Returns 0 when no mission is available.
        foreach (int missionId in MissionsDB.GetMissionsChain())
        {
            if (MissionsDB.Contains(missionId) && account.IsMissionAvailable(MissionsDB.Get(missionId)))
            {
                lastMission = missionId;
            }
        }
        return lastMission;
    }

    public static Dictionary<int, List<int>> FindAllUpgrades(UpgradeData.TargetType targetType)
    {
        // Groups the ids of upgrades of one target type by slot index, with each slot's list
        // sorted ascending.
        Dictionary<int, List<int>> upgrades = new Dictionary<int, List<int>>();
        foreach (UpgradeData upgrade in UpgradesDB.Iterator())
        {
            if (upgrade.targetType != targetType)
            {
                continue;
            }

            List<int> slot;
            if (!upgrades.TryGetValue(upgrade.slotIndex, out slot))
            {
                slot = new List<int>();
                upgrades[upgrade.slotIndex] = slot;
            }
            slot.Add(upgrade.id);
        }

        foreach (List<int> slot in upgrades.Values)
        {
            slot.Sort();
        }
        return upgrades;
    }

    public static string CreateObjectivesText(QuestEventManager questManager, bool withChallenges, bool onlyActive)
    {
        if (questManager == null)
        {
            return string.Empty;
        }

        StringBuilder text = new StringBuilder();
        foreach (QuestEvent questEvent in questManager.GetEvents())
        {
            // Challenges are left out unless asked for; onlyActive also drops events that are
            // inactive or complete.
            if (!questEvent.isShowAsObjective || (questEvent.IsChallenge() && !withChallenges))
            {
                continue;
            }
            if (onlyActive && (!questEvent.isActive || questEvent.IsComplete()))
            {
                continue;
            }

            string line = GetObjectiveText(questEvent, questManager);
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }
            if (text.Length > 0)
            {
                text.Append('\n');
            }
            text.Append(line);
        }
        return text.ToString();
    }

    private static string GetObjectiveText(QuestEvent questEvent, QuestEventManager questManager)
    {
        string textId = questEvent.GetTextId();
        if (!string.IsNullOrEmpty(textId))
        {
            // the part after '&' is not shown
            string text = Localization.Get(textId);
            int index = text.IndexOf('&');
            // Only an '&' after the first character cuts the text, and trailing spaces before it
            // are trimmed; an '&' at index 0 leaves the text whole.
            return index > 0 ? text.Remove(index).TrimEnd(' ') : text;
        }

        // With no text id, the localized conditions that have text ids are joined with commas. An
        // empty result is skipped by the caller.
        StringBuilder conditions = new StringBuilder();
        foreach (QuestCondition condition in questEvent.GetConditions())
        {
            if (string.IsNullOrEmpty(condition.GetTextId()))
            {
                continue;
            }
            if (conditions.Length > 0)
            {
                conditions.Append(", ");
            }
            conditions.Append(LocalizationUtils.LocalizeQuestCondition(condition, questManager));
        }
        return conditions.ToString();
    }

    public static List<QuestEvent> GrabQuestEventsWithChallenges(QuestEventManager questManager, AccountData account)
    {
        List<QuestEvent> challenges = new List<QuestEvent>();
        if (questManager == null || account == null)
        {
            return challenges;
        }

        List<int> challengeIds = new List<int>();
        foreach (QuestEvent questEvent in questManager.GetEvents())
        {
            // Keeps one event per challenge id, the first one met. Each victory quest is inserted
            // at the front, so the last one found ends up first.
            if (!questEvent.IsChallenge() || challengeIds.Contains(questEvent.challengeId))
            {
                continue;
            }

            challengeIds.Add(questEvent.challengeId);
            if (questEvent.IsVictoryQuest())
            {
                challenges.Insert(0, questEvent);
            }
            else
            {
                challenges.Add(questEvent);
            }
        }
        return challenges;
    }

    public static void UpdateUnitsVisualUpgrades(AccountData account, GameObject model, UpgradeData.TargetType targetType)
    {
        if (account == null || model == null)
        {
            return;
        }

        UnitAccessories accessories = model.GetComponent<UnitAccessories>();
        if (accessories == null)
        {
            return;
        }

        List<UpgradeData> selected = new List<UpgradeData>();
        foreach (UpgradeData upgrade in UpgradesDB.Iterator())
        {
            // A visualBonus of -1 marks an upgrade with no accessory. All unselected accessories
            // are removed before any selected one is equipped, so a removal can't undo an equip of
            // the same type.
            if (upgrade.targetType != targetType || upgrade.visualBonus == -1)
            {
                continue;
            }

            if (account.IsUpgradeSelected(upgrade.id))
            {
                selected.Add(upgrade);
            }
            else
            {
                accessories.RemoveAccessory((UnitAccessories.Type)upgrade.visualBonus);
            }
        }

        foreach (UpgradeData upgrade in selected)
        {
            accessories.EquipAccessory((UnitAccessories.Type)upgrade.visualBonus);
        }
    }

    public static Store GetPlatformProvider()
    {
        // Any platform other than Android gets NONE.
        return Application.platform == RuntimePlatform.Android ? Store.GooglePlay : Store.NONE;
    }

    #endregion

    #region runtime

    public static void UpdateTargetFPS()
    {
        // 60 frames per second with HD assets, otherwise 30.
        Application.targetFrameRate = ApplicationWrapper.HDAssets ? 60 : 30;
    }

    public static void RunWhenNoGlitches(MonoBehaviour owner, Action action)
    {
        if (action == null)
        {
            return;
        }

        // A coroutine can't run on a missing or inactive owner, so the action runs at once
        // instead.
        if (owner == null || !owner.gameObject.activeInHierarchy)
        {
            action();
            return;
        }
        owner.StartCoroutine(RunAfterFrame(action));
    }

    private static IEnumerator RunAfterFrame(Action action)
    {
        // Waits for the end of this frame and then one more frame before running the action.
        yield return new WaitForEndOfFrame();
        yield return null;
        action();
    }

    public static IEnumerator PlayIntroMovie(bool canSkip, UITexture movieTexture, AudioSource movieAudio, GameObject moviePlayer, GameObject uiToHide, Action onEnd)
    {
        UIUtils.SetActive(uiToHide, false);
        UIUtils.SetActive(moviePlayer, true);
        if (movieTexture != null)
        {
            UIUtils.SetActive(movieTexture.gameObject, true);
        }

        float duration = 0f;
        if (movieAudio != null && movieAudio.clip != null)
        {
            duration = movieAudio.clip.length;
            movieAudio.Play();
        }

        // the tap that started the movie must not end it
        yield return null;

        float time = 0f;
        // The length comes from the audio clip; with no clip, the loop is skipped and the movie
        // ends after one frame.
        while (time < duration)
        {
            // Skipping is allowed only when canSkip is set. Escape also covers the Android back
            // button.
            if (canSkip && (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Escape)))
            {
                break;
            }
            time += Time.deltaTime;
            yield return null;
        }

        if (movieAudio != null)
        {
            movieAudio.Stop();
        }
        UIUtils.SetActive(moviePlayer, false);
        UIUtils.SetActive(uiToHide, true);

        // onEnd runs whether the movie finished or was skipped.
        if (onEnd != null)
        {
            onEnd();
        }
    }

    public static void DebugLog(string message)
    {
        Debug.Log(message);
    }

    public static void DebugLogError(string message)
    {
        Debug.LogError(message);
    }

    #endregion
}
