// Stand-in for UnityEngine.ColorUtility: reading colours written as HTML strings.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        // The colour names the engine accepts, as 0xRRGGBB.
        private static readonly Dictionary<string, uint> Names = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", 0xFF0000 }, { "cyan", 0x00FFFF }, { "blue", 0x0000FF }, { "darkblue", 0x0000A0 },
            { "lightblue", 0xADD8E6 }, { "purple", 0x800080 }, { "yellow", 0xFFFF00 }, { "lime", 0x00FF00 },
            { "fuchsia", 0xFF00FF }, { "white", 0xFFFFFF }, { "silver", 0xC0C0C0 }, { "grey", 0x808080 },
            { "black", 0x000000 }, { "orange", 0xFFA500 }, { "brown", 0xA52A2A }, { "maroon", 0x800000 },
            { "green", 0x008000 }, { "olive", 0x808000 }, { "navy", 0x000080 }, { "teal", 0x008080 },
            { "aqua", 0x00FFFF }, { "magenta", 0xFF00FF },
        };

        // Reads "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name. On failure the colour is
        // (0, 0, 0, 0) and the result false.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 0f);
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            if (htmlString[0] != '#')
            {
                if (Names.TryGetValue(htmlString, out uint rgb))
                {
                    color = FromBytes((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF, 0xFF);
                    return true;
                }
                return false;
            }
            string hex = htmlString.Substring(1);
            if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v))
            {
                return false;
            }
            switch (hex.Length)
            {
                case 3:
                    color = FromBytes(((v >> 8) & 0xF) * 17, ((v >> 4) & 0xF) * 17, (v & 0xF) * 17, 0xFF);
                    return true;
                case 4:
                    color = FromBytes(((v >> 12) & 0xF) * 17, ((v >> 8) & 0xF) * 17, ((v >> 4) & 0xF) * 17, (v & 0xF) * 17);
                    return true;
                case 6:
                    color = FromBytes((v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF, 0xFF);
                    return true;
                case 8:
                    color = FromBytes((v >> 24) & 0xFF, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
                    return true;
                default:
                    return false;
            }
        }

        private static Color FromBytes(uint r, uint g, uint b, uint a)
        {
            return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        }
    }
}
