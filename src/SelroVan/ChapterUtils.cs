/*
 * Looks up a fixed table that maps chapter numbers to ordered lists of challenge ids, with one id
 * per mission position in the chapter.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroVan
{
	public static class ChapterUtils
	{
		static Dictionary<int, List<int>> victoryChallenges = new Dictionary<int, List<int>> {
			{
				1,
				new List<int> {
					38,
					1048,
					1049,
					1050,
					1051,
					1072
				}
			},

			{
				2,
				new List<int> {
					1043,
					1073,
					1074,
					1069,
					1070,
					1044
				}
			},

			{
				3,
				new List<int> {
					1047,
					1075,
					40,
					1042,
					1063,
					1071,
					1066
				}
			},

			{
				4,
				new List<int> {
					1123,
					1127,
					1160,
					1133,
					1139,
					1152,
					1141,
					1146,
					1147,
					1148
				}
			}
		};

		/// <summary>
		/// Mission positions are 1-based: chapter 2, mission 3 reads list index 2, id 1069. An
		/// unknown chapter, or a position outside 1..Count, gives -1.
		/// </summary>
		public static int GetVictoryChallengeId (int chapter, int missionInChapterIndex)
		{
			if (HasVictoryChallengeInChapter (chapter, missionInChapterIndex))
				return GetVictoryChallenges (chapter) [missionInChapterIndex - 1];
			else
				return -1;
		}

		public static bool HasChapter (int chapter)
		{
			return victoryChallenges.ContainsKey (chapter);
		}

		public static bool HasVictoryChallengeInChapter (int chapter, int missionInChapterIndex)
		{
			return HasChapter (chapter) && missionInChapterIndex > 0 && !(missionInChapterIndex > victoryChallenges [chapter].Count);
		}

		public static List<int> GetVictoryChallenges (int chapter)
		{
			// An unknown chapter gives a new empty list, while a known chapter gives the table's
			// own list object.
			return HasChapter (chapter) ? victoryChallenges [chapter] : new List<int> ();
		}

		/// <summary>
		/// Returns the largest chapter key, which is 4 for this table, or 0 if the table were
		/// empty.
		/// </summary>
		public static int GetMaxChapter ()
		{
			int maxChapter = 0;
			foreach (int chapter in victoryChallenges.Keys) {
				maxChapter = maxChapter < chapter ? chapter : maxChapter;
			}
			return maxChapter;
		}
	}
}
