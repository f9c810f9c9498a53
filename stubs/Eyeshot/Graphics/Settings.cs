// Plain stand-in for devDept Eyeshot, written from its callers.
using System.Drawing;

namespace devDept.Graphics
{
    #region Enums

    /// <summary>How the viewport background is filled.</summary>
    public enum backgroundStyleType
    {
        /// <summary>One colour (TopColor).</summary>
        Solid,
        /// <summary>Vertical gradient from bottom through intermediate to top colour.</summary>
        LinearGradient,
        /// <summary>Gradient in the bottom half only, top colour above.</summary>
        BottomHalfGradient
    }

    /// <summary>Colour theme of the viewport decorations.</summary>
    public enum colorThemeType
    {
        /// <summary>Chosen from the background.</summary>
        Auto,
        /// <summary>Light theme.</summary>
        Light,
        /// <summary>Dark theme.</summary>
        Dark
    }

    /// <summary>Camera projection.</summary>
    public enum projectionType
    {
        /// <summary>Parallel projection.</summary>
        Orthographic,
        /// <summary>Central projection.</summary>
        Perspective
    }

    /// <summary>Quality of realistic shadows (a GPU option; recorded only).</summary>
    public enum realisticShadowQualityType
    {
        /// <summary>Low.</summary>
        Low,
        /// <summary>Medium.</summary>
        Medium,
        /// <summary>High.</summary>
        High
    }

    /// <summary>Shadow mode of a display mode (a GPU option; recorded only).</summary>
    public enum shadowType
    {
        /// <summary>No shadow.</summary>
        None,
        /// <summary>Planar shadow.</summary>
        Planar,
        /// <summary>Shadow while navigating.</summary>
        Playback,
        /// <summary>Realistic shadow.</summary>
        Realistic
    }

    #endregion

    /// <summary>
    /// Viewport background: style and colours.
    /// </summary>
    public partial class BackgroundSettings
    {
        /// <summary>Creates the settings (image is ignored: only colour backgrounds are painted).</summary>
        public BackgroundSettings(backgroundStyleType style, Color bottomColor, Color intermediateColor, Color topColor,
            double intermediateColorPosition, Image image)
        {
            StyleMode = style;
            BottomColor = bottomColor;
            IntermediateColor = intermediateColor;
            TopColor = topColor;
            IntermediateColorPosition = intermediateColorPosition;
        }

        /// <summary>Creates the settings with a colour theme and its value.</summary>
        public BackgroundSettings(backgroundStyleType style, Color bottomColor, Color intermediateColor, Color topColor,
            double intermediateColorPosition, Image image, colorThemeType colorTheme, double colorThemeValue)
            : this(style, bottomColor, intermediateColor, topColor, intermediateColorPosition, image)
        {
            ColorTheme = colorTheme;
        }

        /// <summary>Top colour.</summary>
        public Color TopColor { get; set; }

        internal backgroundStyleType StyleMode { get; set; }

        internal Color BottomColor { get; set; }

        internal Color IntermediateColor { get; set; }

        internal double IntermediateColorPosition { get; set; }

        internal colorThemeType ColorTheme { get; set; }
    }
}
