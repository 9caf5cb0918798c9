/*
 * Sorts info event ids by prefix into veteran congratulation, reminder or neither, and decides
 * whether a congratulation should be shown. It shows only for a veteran who should be notified,
 * and only once per id, tracked by a PlayerPrefs key equal to the id. Reminders are recognised but
 * never shown by this check.
 */
using UnityEngine;

public class VeteranInfoEventsManager : MonoBehaviour
{
	private enum InfoEventType
	{
		None,
		Congrats,
		Reminder
	}

	private static InfoEventType GetVeteranInfoEventType(string infoEventId)
	{
		InfoEventType type = InfoEventType.None;

		// A null id throws here; ids with any suffix after these prefixes still match.
		if (infoEventId.StartsWith ("info_veteran.congrats")) 
			type = InfoEventType.Congrats;
		else if (infoEventId.StartsWith ("info_veteran.reminder")) 
			type = InfoEventType.Reminder;

		return type;
	}

	public static bool IsVeteranInfoEvent(string infoEventId)
	{
		return GetVeteranInfoEventType (infoEventId) != InfoEventType.None;
    }

	public static bool NeedToShowVeteranInfoEvent (string infoEventId)
	{
		InfoEventType type = GetVeteranInfoEventType (infoEventId);

        if (type == InfoEventType.Congrats 
            && AccountUtils.IsVeteran(false)
            && AccountUtils.ShouldNotifyAboutVeteran())
        {
            // no info event key set yet --> never shown before
            bool showed = (PlayerPrefs.GetInt(infoEventId, -1) != -1);

            if (!showed)
            {
                // Marking the key before returning true makes every later call for the same id
                // return false.
                PlayerPrefs.SetInt(infoEventId, 1);
                return true;
            }
        }

		return false;
	}
}
