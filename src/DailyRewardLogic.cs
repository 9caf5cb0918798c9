/*
 * Groups the serialized rewards into per-season lists indexed by day, and logs each season's
 * reward ids as one comma-separated line.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DailyRewardLogic : MonoBehaviour {
    
    [System.Serializable]
    public class DailyRewardData
    {
        public string strId;
        public int rewardId;
        public int day;
        public int season;
    }

	[SerializeField]
	private DailyRewardData[] dataArray;

	// Use this for initialization
	void Start ()
	{
	    List<List<int>> seasonList = new List<List<int>>();
	    for (int i = 0; i < dataArray.Length; i++)
	    {
	        DailyRewardData data = dataArray[i];
	        int day = data.day;
	        int season = data.season;

            if (day < 0 || data.season < 0)
	        {
	            continue;
	        }

	        // Lists grow on demand, and gaps left by missing days hold 0; for example, setting
	        // only day 2 gives 0, 0, id.
	        while (seasonList.Count <= season)
	        {
	            seasonList.Add(new List<int>());
	        }

	        List<int> seasons = seasonList[season];
	        while (seasons.Count <= day)
	        {
	            seasons.Add(0);
	        }

            // A duplicate season and day overwrites the earlier one, so the later array entry
            // wins.
            seasons[day] = data.rewardId;
	    }

	    for (int index = 0; index < seasonList.Count; index++)
	    {
	        StringBuilder builder = new StringBuilder();
	        for (int i = 0; i < seasonList[index].Count; i++)
	        {
	            // Each id is followed by a separator, so every line ends with a trailing comma and
	            // space.
	            builder.Append(seasonList[index][i].ToString() + ", ");
	        }
            Debug.Log(builder.ToString());
	    }

	}
}
