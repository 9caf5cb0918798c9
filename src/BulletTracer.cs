/*
 * Decides whether a straight shot between two grid cells is clear. It tests the segment joining
 * the two cell centres against square outlines of every blocking cell in their bounding box. Trace
 * drives the search using a caller predicate for passable cells; IsCollide splits each square into
 * four edges, which IsCollideLineAndLine checks with the help of Area and IntersectBound.
 */
using UnityEngine;

public class BulletTracer
{
	/// <summary>
	/// Fails at once if the end cell is not passable. The start cell gets no special treatment: if
	/// it is blocking, the segment leaving its centre crosses its own square, and the trace fails.
	/// </summary>
	public static bool Trace (int startI, int startJ, int endI, int endJ, System.Func<int, int, bool> IsShootable)
	{
		if (IsShootable (endI, endJ) == false) {
			return false;
		}

		float step = 1f;
		float halfStep = step * 0.5f;

		int minI = System.Math.Min (startI, endI);
		int maxI = System.Math.Max (startI, endI);
		int minJ = System.Math.Min (startJ, endJ);
		int maxJ = System.Math.Max (startJ, endJ);

		float cellCenterI, cellCenterJ;

		// Each endpoint is a cell centre, so cell (i, j) maps to (i + 0.5, j + 0.5).
		float halfNormalX = startI + halfStep;
		float halfNormalZ = startJ + halfStep;
		float enemyNormalX = endI + halfStep;
		float enemyNormalZ = endJ + halfStep;

		bool isLookThroughFound = false; // for replicate Halfway Defense
		for (int cellI = minI; cellI <= maxI; cellI++) {
			cellCenterI = cellI + halfStep;
			for (int cellJ = minJ; cellJ <= maxJ; cellJ++) {
				cellCenterJ = cellJ + halfStep;
				bool cellContent = IsShootable (cellI, cellJ);
				if (cellContent)
					continue; // without collider
				// Any hit on the shrunken square, whose side is 0.805 of a cell, blocks the shot
				// outright.
				if (IsCollide (cellCenterI, cellCenterJ, step * 0.805f, halfNormalX, halfNormalZ, enemyNormalX, enemyNormalZ))
				{
					return false;
				}

				// A hit on the full square only grazes the cell; one graze is allowed and a second
				// blocks. Example: from (0,0) to (1,1) the segment passes through corner (1,1). It
				// touches the full squares of cells (1,0) and (0,1) but neither shrunken square,
				// so the shot fails only if both cells are blocking.
				if (IsCollide (cellCenterI, cellCenterJ, step, halfNormalX, halfNormalZ, enemyNormalX, enemyNormalZ)) {
					if (isLookThroughFound) {
						return false;
					}
					isLookThroughFound = true;
				}
			}
		}

		return true;
	}

	public static bool TraceNullAndJumpOver (
		int startI,
		int startJ,
		int endI,
		int endJ,
		System.Func<int, int, bool> IsExistAndCanJumpOver)
	{
		return Trace (startI, startJ, endI, endJ, IsExistAndCanJumpOver);
	}

	/// <summary>
	/// Reports a hit when the segment crosses or touches any of the four edges of the axis-aligned
	/// square.
	/// </summary>
	private static bool IsCollide (
		float centerX,
		float ceneterZ,
		float size,
		float startX,
		float startZ,
		float endX,
		float endZ)
	{
		float halfSize = size * 0.5f;
		if (IsCollideLineAndLine (
			    centerX - halfSize,
			    ceneterZ - halfSize,
			    centerX + halfSize,
			    ceneterZ - halfSize,
			    startX,
			    startZ,
			    endX,
			    endZ))
			return true;
		if (IsCollideLineAndLine (
			    centerX + halfSize,
			    ceneterZ - halfSize,
			    centerX + halfSize,
			    ceneterZ + halfSize,
			    startX,
			    startZ,
			    endX,
			    endZ))
			return true;
		if (IsCollideLineAndLine (
			    centerX + halfSize,
			    ceneterZ + halfSize,
			    centerX - halfSize,
			    ceneterZ + halfSize,
			    startX,
			    startZ,
			    endX,
			    endZ))
			return true;
		if (IsCollideLineAndLine (
			    centerX - halfSize,
			    ceneterZ + halfSize,
			    centerX - halfSize,
			    ceneterZ - halfSize,
			    startX,
			    startZ,
			    endX,
			    endZ))
			return true;
		return false;
	}

	private static bool IsCollideLineAndLine (
		float p1StartX,
		float p1StartZ,
		float p1EndX,
		float p1EndZ,
		float p2StartX,
		float p2StartZ,
		float p2EndX,
		float p2EndZ)
	{
		// The segments' bounding boxes must overlap, and each segment's endpoints must lie on
		// opposite sides of, or on, the other's line; a product of zero counts as touching.
		return IntersectBound (p1StartX, p1EndX, p2StartX, p2EndX)
			&& IntersectBound (p1StartZ, p1EndZ, p2StartZ, p2EndZ)
			&& Area (p1StartX, p1StartZ, p1EndX, p1EndZ, p2StartX, p2StartZ) * Area (p1StartX, p1StartZ, p1EndX, p1EndZ, p2EndX, p2EndZ) <= 0
			&& Area (p2StartX, p2StartZ, p2EndX, p2EndZ, p1StartX, p1StartZ) * Area (p2StartX, p2StartZ, p2EndX, p2EndZ, p1EndX, p1EndZ) <= 0;
	}

	/// <summary>
	/// The 2D cross product of (p2 - p1) and (p3 - p1): its sign tells which side of line p1-p2
	/// point p3 lies on.
	/// </summary>
	private static float Area (float x1, float y1, float x2, float y2, float x3, float y3)
	{
		return (x2 - x1) * (y3 - y1) - (y2 - y1) * (x3 - x1);
	}

	private static bool IntersectBound (float a, float b, float c, float d)
	{
		// Orders each interval before the inclusive overlap test.
		if (a > b)
			Swap (ref a, ref b);
		if (c > d)
			Swap (ref c, ref d);
		return System.Math.Max (a, c) <= System.Math.Min (b, d);
	}

	private static void Swap (ref float a, ref float b)
	{
		float tmp = b;
		b = a;
		a = tmp;
	}
}
