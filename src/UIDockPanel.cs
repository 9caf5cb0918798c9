/*
 * Lays out a list of UI elements inside a rectangle of size baseSize centred on the origin. Each
 * element is docked to an edge, a corner, or the whole remaining area. SimpleReposition measures
 * that rectangle, either from a UIDockPanelObject on the same GameObject or from the UI camera's
 * pixel rect scaled by the UIRoot, then walks objects in array order. For each element,
 * SimpleSetPosition places it against the edges left by earlier elements, and SimpleSetSize then
 * stretches it along its chosen axis up to those edges. Elements with take set are added to
 * objectsTakes afterwards, so they limit only the elements that follow them in the array.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Makes Awake and Update run in the editor as well, which lets Update redo the layout while the
/// game is not playing.
/// </summary>
[ExecuteInEditMode]
public class UIDockPanel : MonoBehaviour
{
	/// <summary>
	/// Elements to lay out. Their array order is the layout order, because each one is placed
	/// against the space taken by earlier ones. Null entries are skipped.
	/// </summary>
	public UIDockPanelObject[] objects = new UIDockPanelObject[0];
	/// <summary>
	/// UIRoot found among the parents when there is no UIDockPanelObject on this GameObject. It
	/// supplies the pixel size adjustment and the active height.
	/// </summary>
	UIRoot mRoot;
	/// <summary>
	/// Last camera pixel rect read. It is kept between calls, so when no camera is found the
	/// previous rect, or an empty one, gives the area size.
	/// </summary>
	Rect mRect;
	/// <summary>
	/// Camera whose pixel rect gives the panel size. If it is null, SimpleReposition looks one up
	/// by this GameObject's layer and stores it here.
	/// </summary>
	public Camera uiCamera;
	
	/// <summary>
	/// Elements already laid out in the current pass whose take flag is set. The list is rebuilt
	/// empty on each SimpleReposition, and every edge query in this class reads from it.
	/// </summary>
	List<UIDockPanelObject> objectsTakes;
	/// <summary>
	/// Width and height of the layout area, with its edges at plus and minus half of each. An 800
	/// by 600 area spans x from -400 to 400 and y from -300 to 300.
	/// </summary>
	Vector2 baseSize;

	/// <summary>
	/// Lays out once when the component wakes, both in play mode and, through ExecuteInEditMode, in
	/// the editor.
	/// </summary>
	void Awake()
	{
		SimpleReposition();
	}

	/// <summary>
	/// Detaches ScreenSizeChanged from the UICamera resize event.
	/// </summary>
	void OnDestroy()
	{
		UICamera.onScreenResize -= ScreenSizeChanged;
	}

	void ScreenSizeChanged()
	{
	}

	/// <summary>
	/// Computes the centre of obj from its dock. On each docked axis it starts from the innermost
	/// edge among the matching taken elements, or from the area edge when there are none, then
	/// moves inward by half of obj's width or height. An axis that is not docked stays at 0. The
	/// width and height are obj.size, multiplied by local scale when useLocalScale is set, read
	/// before SimpleSetSize resets it. obj.offset is added at the end.
	/// </summary>
	void SimpleSetPosition(UIDockPanelObject obj)
	{
		var x = 0f;
		var y = 0f;
		switch (obj.dock)
		{
			case UIDockPanelObject.AligmentDock.Top:
				{
					// Top limits: any Top element, plus TopLeft or TopRight ones only when
					// stretched horizontally, because && binds tighter than ||. The same
					// precedence holds in every filter in this class: only the parenthesised docks
					// need the stretch.
					var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Top || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
					// The lowest yMin among the top limits is the top of the free space. With a
					// 600-high area and nothing taken, y starts at 300; a taken Top bar whose yMin
					// is 200 moves it to 200 instead.
					y = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
					// Moves down by half the height so the element's top edge touches the limit. A
					// height of 100 against the area top of 300 gives a centre of 250.
					y -= ((obj.size.y * (obj.useLocalScale ? obj.transform.localScale.y : 1f)) / 2);
					x = 0;
				}
				break;
			// Corner docks combine two rules: the top-edge rule sets y and the left-edge rule sets
			// x.
			case UIDockPanelObject.AligmentDock.TopLeft:
				{
					var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Top || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
					y = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
					y -= ((obj.size.y * (obj.useLocalScale ? obj.transform.localScale.y : 1f)) / 2);
					// Left limits: any Left element, or TopLeft or BottomLeft ones stretched
					// vertically. The rightmost xMax among them is used, else -baseSize.x/2.
					objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Left || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.BottomLeft) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
					x = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
					// Moves right by half the width so the left edge sits on the limit. A width of
					// 200 in an 800-wide area with nothing taken gives x = -400 + 100 = -300.
					x += ((obj.size.x * (obj.useLocalScale ? obj.transform.localScale.x : 1f)) / 2);
				}
				break;
			case UIDockPanelObject.AligmentDock.Left:
				{
					var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Left || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.BottomLeft) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
					x = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
					x += ((obj.size.x * (obj.useLocalScale ? obj.transform.localScale.x : 1f)) / 2);
					y = 0;
				}
				break;
			case UIDockPanelObject.AligmentDock.BottomLeft:
				{
					var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Left || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.BottomLeft) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
					x = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
					x += ((obj.size.x * (obj.useLocalScale ? obj.transform.localScale.x : 1f)) / 2);
					// The bottom limit mirrors the top one. It uses the highest yMax of Bottom
					// elements or horizontally stretched bottom corners, else -baseSize.y/2, and
					// the centre then moves up by half the height.
					objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Bottom || (t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
					y = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
					y += ((obj.size.y * (obj.useLocalScale ? obj.transform.localScale.y : 1f)) / 2);
				}
				break;
			case UIDockPanelObject.AligmentDock.Bottom:
				{
					var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Bottom || (t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
					y = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
					y += ((obj.size.y * (obj.useLocalScale ? obj.transform.localScale.y : 1f)) / 2);
					x = 0;
				}
				break;
			case UIDockPanelObject.AligmentDock.BottomRight:
				{
					var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Bottom || (t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
					y = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
					y += ((obj.size.y * (obj.useLocalScale ? obj.transform.localScale.y : 1f)) / 2);
					// Right limit: the leftmost xMin of Right elements or vertically stretched
					// right corners, else +baseSize.x/2. The centre then moves left by half the
					// width.
					objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Right || (t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
					x = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
					x -= ((obj.size.x * (obj.useLocalScale ? obj.transform.localScale.x : 1f)) / 2);
				}
				break;
			case UIDockPanelObject.AligmentDock.Right:
				{
					var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Right || (t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
					x = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
					x -= ((obj.size.x * (obj.useLocalScale ? obj.transform.localScale.x : 1f)) / 2);
					y = 0;
				}
				break;
			case UIDockPanelObject.AligmentDock.TopRight:
				{
					var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Right || (t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
					x = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
					x -= ((obj.size.x * (obj.useLocalScale ? obj.transform.localScale.x : 1f)) / 2);
					objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Top || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
					y = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
					y -= ((obj.size.y * (obj.useLocalScale ? obj.transform.localScale.y : 1f)) / 2);
				}
				break;
			// Fill gets no docking shift here and stays at the origin plus offset. Its real extent
			// comes from SimpleSetSize, which spans the free area.
			case UIDockPanelObject.AligmentDock.Fill:
				break;
		}

		// z is passed as 0 in every case.
		obj.SetPosition(new Vector3(x + obj.offset.x, y + obj.offset.y, 0f));
	}

	/// <summary>
	/// Resets obj to its minimum size, works out a span x1..x2 by y1..y2, and writes both size and
	/// centre from that span. Without stretch the span is obj's own bounds, except for Fill, which
	/// spans the free area between taken elements on all four sides. Horizontal stretch runs x
	/// between the left and right limits and keeps obj's own y. Vertical stretch does the reverse.
	/// Which taken elements count as limits depends on obj's dock.
	/// </summary>
	void SimpleSetSize(UIDockPanelObject obj)
	{
		var x1 = 0f;
		var x2 = 0f;
		var y1 = 0f;
		var y2 = 0f;
		
		// Size returns to minSize first, and every xMin, xMax, yMin and yMax read below comes
		// after this reset.
		obj.size = obj.minSize;

		switch (obj.stretch)
		{
			// No stretch: the span is obj's own bounds as read through xMin, xMax, yMin and yMax.
			case UIDockPanelObject.StretchDock.None:
				{
					x1 = obj.xMin;
					x2 = obj.xMax;
					y1 = obj.yMin;
					y2 = obj.yMax;
					// Fill runs from the rightmost left-side edge to the leftmost right-side edge,
					// and from the highest bottom edge to the lowest top edge. With nothing taken
					// in an 800 by 600 area, that is -400..400 by -300..300, giving size 800 by
					// 600 centred at 0,0.
					if (obj.dock == UIDockPanelObject.AligmentDock.Fill)
					{
						var objesctX = objectsTakes
						.Where(t => t.dock == UIDockPanelObject.AligmentDock.Left || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.BottomLeft) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
						x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
						objesctX = objectsTakes
							.Where(t => t.dock == UIDockPanelObject.AligmentDock.Right || (t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
						x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
						objesctX = objectsTakes
							.Where(t => t.dock == UIDockPanelObject.AligmentDock.Top || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
						y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
						objesctX = objectsTakes
							.Where(t => t.dock == UIDockPanelObject.AligmentDock.Bottom || (t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
						y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
					}
				}
				break;
			// Horizontal stretch: x1 is the rightmost xMax of the left-hand limits and x2 the
			// leftmost xMin of the right-hand limits, falling back to the area edges, while y
			// keeps obj's own bounds. A Fill dock has no case here and would leave all four bounds
			// at 0, but SimpleReposition switches Fill to StretchDock.None first.
			case UIDockPanelObject.StretchDock.Horizontal:
				switch (obj.dock)
				{
					case UIDockPanelObject.AligmentDock.Top:
						{
							// For a Top bar, the left limit is any TopLeft element, or a Left or
							// BottomLeft element that stretches vertically.
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopLeft || (t.dock == UIDockPanelObject.AligmentDock.Left || t.dock == UIDockPanelObject.AligmentDock.BottomLeft) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopRight || (t.dock == UIDockPanelObject.AligmentDock.Right || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
							y2 = obj.yMax;
							y1 = obj.yMin;
						}
						break;
					case UIDockPanelObject.AligmentDock.TopLeft:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopLeft || (t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.Left) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
							// Besides the right-side docks, this right-limit filter also counts
							// any Top element and Bottom ones stretched vertically.
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.Top || (t.dock == UIDockPanelObject.AligmentDock.BottomRight  || t.dock == UIDockPanelObject.AligmentDock.Right || t.dock == UIDockPanelObject.AligmentDock.Bottom) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
							y2 = obj.yMax;
							y1 = obj.yMin;
						}
						break;
					case UIDockPanelObject.AligmentDock.Left:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Left || (t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.TopLeft) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Right || (t.dock == UIDockPanelObject.AligmentDock.BottomRight || t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.Top) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
							y2 = obj.yMax;
							y1 = obj.yMin;
						}
						break;
					case UIDockPanelObject.AligmentDock.BottomLeft:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomLeft || (t.dock == UIDockPanelObject.AligmentDock.Left || t.dock == UIDockPanelObject.AligmentDock.TopLeft) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomRight || t.dock == UIDockPanelObject.AligmentDock.Bottom || (t.dock == UIDockPanelObject.AligmentDock.Right || t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.Top) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
							y2 = obj.yMax;
							y1 = obj.yMin;
						}
						break;
					case UIDockPanelObject.AligmentDock.Bottom:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomLeft || (t.dock == UIDockPanelObject.AligmentDock.Left || t.dock == UIDockPanelObject.AligmentDock.TopLeft) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomRight || (t.dock == UIDockPanelObject.AligmentDock.Right || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
							y2 = obj.yMax;
							y1 = obj.yMin;
						}
						break;
					case UIDockPanelObject.AligmentDock.BottomRight:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.BottomLeft || (t.dock == UIDockPanelObject.AligmentDock.Left || t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.Top) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomRight || (t.dock == UIDockPanelObject.AligmentDock.Right || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
							y2 = obj.yMax;
							y1 = obj.yMin;
						}
						break;
					case UIDockPanelObject.AligmentDock.Right:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Left || (t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.Top) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Right || (t.dock == UIDockPanelObject.AligmentDock.BottomRight || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
							y2 = obj.yMax;
							y1 = obj.yMin;
						}
						break;
					case UIDockPanelObject.AligmentDock.TopRight:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Top||t.dock == UIDockPanelObject.AligmentDock.TopLeft || (t.dock == UIDockPanelObject.AligmentDock.Left || t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.Bottom) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x1 = objesctX.Any() ? objesctX.Max(z => z.xMax) : baseSize.x / 2 * -1;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopRight || (t.dock == UIDockPanelObject.AligmentDock.BottomRight || t.dock == UIDockPanelObject.AligmentDock.Right) && t.stretch == UIDockPanelObject.StretchDock.Vertical).ToList();
							x2 = objesctX.Any() ? objesctX.Min(z => z.xMin) : baseSize.x / 2;
							y2 = obj.yMax;
							y1 = obj.yMin;
						}
						break;
				}
				break;
			// Vertical stretch: y2 is the lowest yMin of the upper limits and y1 the highest yMax
			// of the lower limits, falling back to plus or minus baseSize.y/2, while x keeps obj's
			// own bounds. Example: for a Left element in a 600-high area, a taken horizontally
			// stretched Top bar with yMin 250 and nothing below gives y from -300 to 250, height
			// 550, centre y -25.
			case UIDockPanelObject.StretchDock.Vertical:
				switch (obj.dock)
				{
					case UIDockPanelObject.AligmentDock.Top:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Top || (t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Bottom || (t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.BottomRight || t.dock == UIDockPanelObject.AligmentDock.Left || t.dock == UIDockPanelObject.AligmentDock.Right) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
							x1 = obj.xMin;
							x2 = obj.xMax;
						}
						break;
					case UIDockPanelObject.AligmentDock.TopLeft:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopLeft || (t.dock == UIDockPanelObject.AligmentDock.Top || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
							// For a TopLeft column, the lower limit counts any Left or BottomLeft
							// element, plus Bottom, BottomRight or Right ones stretched
							// horizontally.
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Left || t.dock == UIDockPanelObject.AligmentDock.BottomLeft || (t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.BottomRight || t.dock == UIDockPanelObject.AligmentDock.Right) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
							x1 = obj.xMin;
							x2 = obj.xMax;
						}
						break;
					case UIDockPanelObject.AligmentDock.Left:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopLeft || (t.dock == UIDockPanelObject.AligmentDock.Top || t.dock == UIDockPanelObject.AligmentDock.TopRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomLeft || (t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
							x1 = obj.xMin;
							x2 = obj.xMax;
						}
						break;
					case UIDockPanelObject.AligmentDock.BottomLeft:
						{
							// For a BottomLeft column, the upper limit counts any TopLeft or Left
							// element, plus Top, TopRight or Right ones stretched horizontally.
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.Left || (t.dock == UIDockPanelObject.AligmentDock.Top || t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.Right) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomLeft || (t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.BottomRight) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
							x1 = obj.xMin;
							x2 = obj.xMax;
						}
						break;
					case UIDockPanelObject.AligmentDock.Bottom:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Top || (t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.Right || t.dock == UIDockPanelObject.AligmentDock.Left) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.Bottom || (t.dock == UIDockPanelObject.AligmentDock.BottomRight || t.dock == UIDockPanelObject.AligmentDock.BottomLeft) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
							x1 = obj.xMin;
							x2 = obj.xMax;
						}
						break;
					case UIDockPanelObject.AligmentDock.BottomRight:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopRight || t.dock == UIDockPanelObject.AligmentDock.Right || (t.dock == UIDockPanelObject.AligmentDock.Left || t.dock == UIDockPanelObject.AligmentDock.TopLeft || t.dock == UIDockPanelObject.AligmentDock.Top) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomRight || (t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.BottomLeft) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
							x1 = obj.xMin;
							x2 = obj.xMax;
						}
						break;
					case UIDockPanelObject.AligmentDock.Right:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopRight || (t.dock == UIDockPanelObject.AligmentDock.Top || t.dock == UIDockPanelObject.AligmentDock.TopLeft) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomRight || (t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.BottomLeft) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
							x1 = obj.xMin;
							x2 = obj.xMax;
						}
						break;
					case UIDockPanelObject.AligmentDock.TopRight:
						{
							var objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.TopRight || (t.dock == UIDockPanelObject.AligmentDock.Top || t.dock == UIDockPanelObject.AligmentDock.TopLeft) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y2 = objesctX.Any() ? objesctX.Min(z => z.yMin) : baseSize.y / 2;
							objesctX = objectsTakes
								.Where(t => t.dock == UIDockPanelObject.AligmentDock.BottomRight || t.dock == UIDockPanelObject.AligmentDock.Right || (t.dock == UIDockPanelObject.AligmentDock.Bottom || t.dock == UIDockPanelObject.AligmentDock.BottomLeft || t.dock == UIDockPanelObject.AligmentDock.Left) && t.stretch == UIDockPanelObject.StretchDock.Horizontal).ToList();
							y1 = objesctX.Any() ? objesctX.Max(z => z.yMax) : baseSize.y / 2 * -1;
							x1 = obj.xMin;
							x2 = obj.xMax;
						}
						break;
				}
				break;
		}
		
		// Divides the span by local scale when useLocalScale is set, so the scaled element covers
		// exactly the span. A span of 800 with scale 2 stores a width of 400.
		obj.SetSize(new Vector2((x2 - x1) / (obj.useLocalScale ? obj.transform.localScale.x : 1f), (y2 - y1) / (obj.useLocalScale ? obj.transform.localScale.y : 1f)));
		// The centre is the midpoint of each span, x2 minus half the width. It replaces the
		// position set by SimpleSetPosition, and obj.offset is not added here.
		obj.SetPosition(new Vector3(x2 - ((x2-x1)/2), y2 - ((y2 - y1)/2), 0f));
	}

	/// <summary>
	/// Measures the layout area and lays out every non-null element in array order. It is public,
	/// and runs from Awake and from Update on each frame while not playing.
	/// </summary>
	public void SimpleReposition()
	{
		var width = 0f;
		var height = 0f;

		// A UIDockPanelObject on this same GameObject makes its size the layout area. In that case
		// the camera and the root are not consulted.
		var looper = gameObject.GetComponent (typeof(UIDockPanelObject)) as UIDockPanelObject;
		if (looper != null) {
			width = looper.size.x;
			height = looper.size.y;
		} else {
			mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
			// A camera is looked up only when none is assigned, and the result is kept in uiCamera
			// for later calls.
			if (uiCamera == null) {
				uiCamera = NGUITools.FindCameraForLayer (gameObject.layer);
			}
			if (uiCamera != null) {
				// Without a camera this assignment is skipped, and mRect keeps whatever it held
				// before.
				mRect = uiCamera.pixelRect;
			}

			width = mRect.width;
			height = mRect.height;

			// Adjust the dimensions earlier calculated using the adjustment made to the pixel size
			var pixelSizeAdjustment = 1f;
			if (mRoot != null) {
				pixelSizeAdjustment = mRoot.pixelSizeAdjustment;
			}
			// With a pixel size adjustment other than 1, both sides are scaled so the height
			// equals the root's activeHeight. A 1920 by 1080 rect with activeHeight 720 scales by
			// 2/3 to 1280 by 720. The height check keeps the division off zero or tiny heights,
			// and mRoot is non-null here because the adjustment stays 1 without it.
			if (pixelSizeAdjustment != 1f && height > 1f) {
				float scale = mRoot.activeHeight / height;
				width *= scale;
				height *= scale;
			}
		}

		// Each pass starts with no taken space, so the result does not depend on the previous
		// pass's list.
		objectsTakes = new List<UIDockPanelObject> ();
		baseSize = new Vector2 (width, height);
		foreach (var obj in objects)
		{
			if (obj == null) {
				continue;
			}

			// Fill never reserves space and never takes the one-axis stretch branches, so it
			// always reaches the Fill case of SimpleSetSize. It fills only what earlier elements
			// left free, because elements later in the array are not yet in objectsTakes when it
			// is sized.
			if (obj.dock == UIDockPanelObject.AligmentDock.Fill) { 
				obj.take = false;
				obj.stretch = UIDockPanelObject.StretchDock.None;
			}

			SimpleSetPosition(obj);

			SimpleSetSize(obj);//Установить размер после размещения позиции, т.к. используются координаты

			// An element is added only after both its position and size are set. Its final bounds
			// therefore limit the elements after it, never itself.
			if (obj.take)
			{
				objectsTakes.Add(obj);
			}
		}//foreach
	}

	/// <summary>
	/// While not playing, the layout is redone every frame so that changes to elements show at
	/// once. During play, the code here lays out only from Awake.
	/// </summary>
	void Update()
	{
		if (Application.isPlaying == false)
		{
			SimpleReposition();
		}
	}
}
