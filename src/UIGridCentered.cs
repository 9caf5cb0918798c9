/*
 * Lays out a container's children in a grid centered on its own origin. Reposition collects the
 * children, skipping inactive ones when hideInactive is set, and can sort them by name. It then
 * works out starting offsets per axis and places each cell at startX + cellWidth*x, -startY -
 * cellHeight*y, starting a new row after maxPerLine. Start lays out once without animation and
 * disables the component; setting repositionNow re-enables it so Update runs one pending
 * Reposition and disables it again.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Extension to NGUI Grid that position inner elements to the from center.
/// </summary>
[AddComponentMenu("NGUI/Extension/Grid Centered")]
public class UIGridCentered : UIWidgetContainer
{
	public enum Arrangement
	{
		Centered,
		CenteredIfFits,
		CenteredFromCeneter,
	}

	public enum Direction
	{
		Horizontal,
		Vertical,
		Both
	}
	
	public Arrangement arrangement;
	public Direction direction;
	public float cellWidth		    = 200f;
	public float cellHeight		    = 200f;
	public bool hideInactive 	    = true;
	public int maxPerLine 		    = 0;
	public bool animateSmoothly 	= false;
	public bool sorted 			    = false;
	public bool keepWithinPanel     = false;

	public bool useAutoScale;
	public float minScale = 1f;
	public float maxScale = 1.5f;
	public int maxElementsCount = -1;

	/// <summary>
	/// Called after the elements have been repositioned.
	/// </summary>
	public OnReposition onReposition;

	public delegate void OnReposition();
	
	protected bool mReposition = false;
	protected UIPanel mPanel;
	protected bool mInitDone = false;
	protected bool mForceReposition = false;
	
	/// <summary>
	/// Want to reposition? Set this to 'true'.
	/// </summary>
	public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }
	
	/// <summary>
	/// Cache the components.
	/// </summary>
	
	protected virtual void Init ()
	{
		mInitDone = true;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
	}
	
	protected virtual void Start ()
	{
		if (!mInitDone) Init();
		// Animation is turned off for the first layout so children start in their places.
		bool smooth = animateSmoothly;
		animateSmoothly = false;
		Reposition();
		animateSmoothly = smooth;
		enabled = false;
	}

	protected virtual void Update ()
	{
		if (mReposition) Reposition();
		enabled = false;
	}
	
	/// <summary>
	/// Sorting function -- sorts by name.
	/// </summary>
	
	static protected int SortByName (Transform a, Transform b) { return string.Compare(a.name, b.name); }
	
	/// <summary>
	/// Sort the list of children before repositioning.
	/// </summary>
	
	protected virtual void Sort (List<Transform> list) { list.Sort(SortByName); }
	
	/// <summary>
	/// Recalculate the position of all elements within the grid.
	/// </summary>
	
	[ContextMenu("Execute")] 
	public virtual void Reposition ()
	{
		// During play, a call before Init only marks a pending reposition for Update;
		// RepositionForce skips this check.
		if (Application.isPlaying && !mInitDone && NGUITools.GetActive(this) && !mForceReposition)
		{
			mReposition = true;
			return;
		}

		if (!mInitDone) Init();

		mReposition = false;
		
		Transform myTrans = transform;
		int x = 0, y = 0;
		List<Transform> list = new List<Transform>();
		
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!t) continue;
			if (hideInactive && !t.gameObject.activeSelf) continue;
			list.Add(t);
		}

		// Sort the list of children based on how the user wants
		if (sorted) Sort(list);

		float startPositionX = direction != Direction.Vertical ? CalcStartPositionX(list.Count) : 0f;
		// An axis left out by direction starts at 0.
		float startPositionY   = direction != Direction.Horizontal ? CalcStartPositionY(list.Count) : 0f;
		if (arrangement == Arrangement.CenteredFromCeneter)
		{
			startPositionX = CalcStartPositionX(list.Count);
			// CenteredFromCeneter centers on both axes whatever direction says, and counts rows
			// with a ceiling: 5 children at 2 per line make 3 rows.
			float rows = maxPerLine > 0 
				? Mathf.Ceil(((float) list.Count) / maxPerLine) 
				: 1;
			startPositionY = rows * 0.5f * -cellHeight + (cellHeight * 0.5f);
		}
		
		for (int i = 0, imax = list.Count; i < imax; ++i)
		{
			Transform t = list[i];
			// Each child keeps its own z.
			float depth = t.localPosition.z;
			Vector3 pos = new Vector3(startPositionX + cellWidth * x, -startPositionY - cellHeight * y, depth);
			
			if (animateSmoothly && Application.isPlaying)
			{
				SpringPosition.Begin(t.gameObject, pos, 15f).updateScrollView = true;
			}
			else
			{
				t.localPosition = pos;
			}
			
			// When maxPerLine is 0 the grid never wraps, so all children share one row.
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		if (arrangement == Arrangement.CenteredFromCeneter && useAutoScale && maxElementsCount != -1 && maxScale > 1f)
		{
			int diff = maxElementsCount - list.Count;
			float kof = minScale;
			if (diff > 0 && list.Count > 0)
			{
				// maxElementsCount - diff equals the child count, so the scale is minScale plus
				// the spread divided by that count. Min 1, max 1.5 and 2 children give 1.25, and
				// one child gives 1.5; at or above maxElementsCount it stays minScale.
				kof += (maxScale - kof) / (maxElementsCount - diff) ;
			}

			transform.localScale = new Vector3(kof, kof, kof);
		}

		if (keepWithinPanel && mPanel != null)
		{
			mPanel.ConstrainTargetToBounds(myTrans, true);
		}

		if (onReposition != null) onReposition();
		
		// no longer need force reposition
		mForceReposition = false;
	}

	/// <summary>
	/// Recalculate the position of all elements within the grid.
	/// </summary>
	public void RepositionForce()
	{
		mForceReposition = true;
		Reposition();
	}
	
	float CalcStartPositionX(int childCount)
	{
		// For example, 3 children with no line limit and cellWidth 200 give -200, so the cells sit
		// at -200, 0 and 200.
		int realMaxPerLine = childCount > maxPerLine && maxPerLine > 0 ? maxPerLine : childCount;
		// var centered from center
		float tmp = realMaxPerLine * 0.5f * -cellWidth + (cellWidth * 0.5f);
		
		if (arrangement == Arrangement.CenteredIfFits)
		{
			// CenteredIfFits reads the panel found by Init. When the row is wider than the clip
			// (or than the screen, if the clip has no width), the row starts at the clip's left
			// edge.
			Vector4 clip = mPanel.baseClipRegion;
			float width = clip.z == 0 ? Screen.width : clip.z;
			
			if (realMaxPerLine * cellWidth > width)
			{
				tmp = clip.x - width * 0.5f + cellWidth * 0.5f;
			}
		}
		return tmp;
	}
	
	float CalcStartPositionY(int childCount)
	{
		childCount--;
		if (childCount < 0)
		{
			childCount = 0;
		}

		// This uses integer division: 5 children at 2 per line give 4/2+1 = 3 rows and a start of
		// -200 with cellHeight 200. After the sign flip in Reposition, the rows sit at y 200, 0
		// and -200.
		float rows = maxPerLine > 0 
			? childCount / maxPerLine + 1
			: 1;
		
		// var centered from center
		float tmp = rows * 0.5f * -cellHeight + (cellHeight * 0.5f);
		
		if (arrangement == Arrangement.CenteredIfFits)
		{
			Vector4 clip = mPanel.baseClipRegion;
			float height = clip.w == 0 ? Screen.height : clip.w;
			
			if (rows * cellHeight > height)
			{
				tmp = clip.y - height * 0.5f + cellHeight * 0.5f;
			}
		}
		return tmp;
	}
}
