/*
 * Defines color records and the table class that loads them from "colors". Each record holds
 * integer channel values, a color-dodge flag, a name and a cubemap intensity, and converts them to
 * Unity values on request.
 */
using UnityEngine;

namespace SelroVan.GameData
{
    public class ColorData : AbstractData
    {
        [DataAttribute(code = 1, name = "red")] public readonly int red;
        [DataAttribute(code = 2, name = "green")] public readonly int green;
        [DataAttribute(code = 3, name = "blue")] public readonly int blue;
        [DataAttribute(code = 4, name = "color_dodge")] public readonly bool colorDodge;
        [DataAttribute(code = 5, name = "name")] public readonly string name;
        [DataAttribute(code = 6, name = "cubemap_intensity")] public readonly int cubemapIntensity;

        public Color GetColor()
        {
            // Each channel is divided by 255 into the 0 to 1 range, so 255 gives 1.0 and 128 about
            // 0.502. Alpha is left at the constructor's default of 1.
            return  new Color(red / 255f, green / 255f, blue / 255f);
        }

        public float GetCubemapIntensity()
        {
            // The intensity is stored as fixed-point with four decimals, so 15000 gives 1.5 and
            // 10000 gives 1.0.
            return cubemapIntensity / 10000f;
        }
    }

    public class ColorsDB : AbstractDB<ColorsDB, ColorData>
    {
        public override int GetVersion()
        {
            return 1;
        }

        public override string GetTableName()
        {
            return "colors";
        }
    }
}
