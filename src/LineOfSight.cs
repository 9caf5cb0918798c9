/*
 * Caches the rows of a diamond-shaped area around a cell for a given radius: row y, from -radius
 * to radius, spans x offsets from -(radius - |y|) to radius - |y|. For radius 2 that gives 5 rows
 * with half-widths 0, 1, 2, 1, 0. Build skips work when the radius is unchanged, so a fresh value
 * asked for radius 0 keeps no list and IsEmpty returns true.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public struct LineOfSight
{
    struct Line
    {
        public int yOffset;
        public int xStartOffset;
        public int xEndOffset;
        
    }

    int _radius;

    List<Line> _lines;

    public bool IsEmpty()
    {
        return _lines != null ? _lines.Count <= 0 : true;
    }

    public int GetLinesNum()
    {
        return _lines == null ? 0 : _lines.Count;
    }

    public int GetXStartOffset(int n)
    {
        if (!IsValidLine(n))
        {
            // An index at or past the row count gives 0.
            return 0;
        }

        return _lines[n].xStartOffset;
    }

    public int GetXEndOffset(int n)
    {
        if (!IsValidLine(n))
        {
            return 0;
        }

        return _lines[n].xEndOffset;
    }

    public int GetYOffset(int n)
    {
        if (!IsValidLine(n))
        {
            return 0;
        }

        return _lines[n].yOffset;
    }

    public void Build(int radius)
    {
        if (radius == _radius)
        {
            return;
        }

        _radius = radius;

        if (_lines == null)
        {
            _lines = new List<Line>();
        }

        _lines.Clear();

        if (_radius == 0)
        {
            _lines.Clear();
            return;
        }

        // Rows run top to bottom, so the first row has yOffset +radius.
        for (int y = -_radius; y <= _radius; ++y)
        {
            Line line;
            //inverting y to use offset directly
            line.yOffset = -y;
            line.xStartOffset = -(_radius - Mathf.Abs(y));
            line.xEndOffset = _radius - Mathf.Abs(y);

            _lines.Add(line);
        }
    }

    private bool IsValidLine(int n)
    {
        return _lines != null && n < _lines.Count;
    }
}
