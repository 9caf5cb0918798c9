// Stand-in for NGUI 3 (Tasharen): NGUIMath, the spring helpers and widget bounds.
using System;
using UnityEngine;

public static class NGUIMath
{
    private static int Milliseconds(float deltaTime)
    {
        if (deltaTime > 1f)
        {
            deltaTime = 1f;
        }
        if (deltaTime < 0f)
        {
            deltaTime = 0f;
        }
        return Mathf.RoundToInt(deltaTime * 1000f);
    }

    public static float SpringLerp(float strength, float deltaTime)
    {
        int ms = Milliseconds(deltaTime);
        return 1f - (float)Math.Pow(1.0 - 0.001 * strength, ms);
    }

    public static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        return Mathf.Lerp(from, to, SpringLerp(strength, deltaTime));
    }

    public static Vector2 SpringLerp(Vector2 from, Vector2 to, float strength, float deltaTime)
    {
        float f = SpringLerp(strength, deltaTime);
        return new Vector2(Mathf.Lerp(from.x, to.x, f), Mathf.Lerp(from.y, to.y, f));
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
    }

    public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
    {
        int ms = Milliseconds(deltaTime);
        double dampeningFactor = 1.0 - strength * 0.001;
        float totalDampening = (float)Math.Pow(dampeningFactor, ms);
        Vector3 total = velocity * (float)((totalDampening - 1.0) / Math.Log(dampeningFactor));
        velocity = velocity * totalDampening;
        return total * 0.06f;
    }

    public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
    {
        Vector2 offset = Vector2.zero;

        float contentX = maxRect.x - minRect.x;
        float contentY = maxRect.y - minRect.y;
        float areaX = maxArea.x - minArea.x;
        float areaY = maxArea.y - minArea.y;

        if (contentX > areaX)
        {
            float diff = contentX - areaX;
            minArea.x -= diff;
            maxArea.x += diff;
        }
        if (contentY > areaY)
        {
            float diff = contentY - areaY;
            minArea.y -= diff;
            maxArea.y += diff;
        }

        if (minRect.x < minArea.x)
        {
            offset.x += minArea.x - minRect.x;
        }
        if (maxRect.x > maxArea.x)
        {
            offset.x -= maxRect.x - maxArea.x;
        }
        if (minRect.y < minArea.y)
        {
            offset.y += minArea.y - minRect.y;
        }
        if (maxRect.y > maxArea.y)
        {
            offset.y -= maxRect.y - maxArea.y;
        }
        return offset;
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        if (relativeTo == null || content == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
        bool found = false;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;

        for (int i = 0; i < widgets.Length; ++i)
        {
            UIWidget w = widgets[i];
            if (w == null || !w.enabled)
            {
                continue;
            }
            Vector3[] corners = w.worldCorners;
            for (int j = 0; j < corners.Length; ++j)
            {
                Vector3 v = relativeTo.InverseTransformPoint(corners[j]);
                if (!found)
                {
                    min = v;
                    max = v;
                    found = true;
                }
                else
                {
                    min = Vector3.Min(min, v);
                    max = Vector3.Max(max, v);
                }
            }
        }

        if (!found)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}
