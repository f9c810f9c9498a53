using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace UnfoldSettings
{
    /// <summary>
    /// A named dash pattern (lengths in mm: positive dash, negative gap, 0 dot).
    /// </summary>
    public class LinePattern
    {
        /// <summary>Name of the pattern.</summary>
        public string PatternName { get; set; }

        /// <summary>Dash and gap lengths.</summary>
        public float[] Pattern { get; set; }
    }

    /// <summary>
    /// How one line category of the unfold output is drawn.
    /// </summary>
    public class LineTypeSettings
    {
        /// <summary>Line category.</summary>
        public eLineType LineType { get; set; }

        /// <summary>Screen colour.</summary>
        public Color Color { get; set; }

        /// <summary>DXF (AutoCAD) colour index.</summary>
        public int ColorIntegerIndex { get; set; }

        /// <summary>DXF colour index as text.</summary>
        public string ColorIndex => ColorIntegerIndex.ToString();

        /// <summary>Dash pattern name ("Continuous" for a solid line).</summary>
        public string PatternName { get; set; }
    }

    /// <summary>
    /// Colours, DXF colour indexes and dash patterns of the line categories of the unfold output.
    /// </summary>
    public static class LineTypesManager
    {
        #region Properties

        /// <summary>The dash patterns the unfold viewport declares.</summary>
        public static List<LinePattern> _lPatterns { get; } = new List<LinePattern>
        {
            new LinePattern { PatternName = "Dashed", Pattern = new float[] { 2f, -1f } },
            new LinePattern { PatternName = "DashDot", Pattern = new float[] { 4f, -1f, 0f, -1f } },
            new LinePattern { PatternName = "Hidden", Pattern = new float[] { 1f, -1f } }
        };

        /// <summary>One entry per eLineType, in the order of the enum.</summary>
        public static List<LineTypeSettings> _lineTypes { get; } = new List<LineTypeSettings>
        {
            Entry(eLineType.Simple, Color.Gray, 8, "Dashed"),
            Entry(eLineType.Contour, Color.White, 7, "Continuous"),
            Entry(eLineType.EXTERNAL_CONTOUR_COLOR, Color.White, 7, "Continuous"),
            Entry(eLineType.BUILDING_LINES_COLOR, Color.Gray, 8, "Dashed"),
            Entry(eLineType.UNFOLDING_FORM_COLOR, Color.Lime, 3, "Continuous"),
            Entry(eLineType.UNFOLDING_FOLD_COLOR, Color.Red, 1, "DashDot"),
            Entry(eLineType.UNFOLDING_ARC_COLOR, Color.Cyan, 4, "Continuous"),
            Entry(eLineType.FOLD_COLOR, Color.Red, 1, "DashDot"),
            Entry(eLineType.FOLD_INTERN_COLOR, Color.Blue, 5, "DashDot"),
            Entry(eLineType.FOLD_VC_COLOR, Color.Magenta, 6, "Dashed"),
            Entry(eLineType.FOLD_SVC_COLOR, Color.Orange, 30, "Dashed"),
            Entry(eLineType.FOLD_OTHERVC_COLOR, Color.Gold, 40, "Dashed"),
            Entry(eLineType.FOLD_VC_INTERSECT_COLOR, Color.Yellow, 2, "Hidden"),
            Entry(eLineType.Fold, Color.Red, 1, "DashDot"),
            Entry(eLineType.Cutline, Color.White, 7, "Continuous"),
            Entry(eLineType.Engraving, Color.Yellow, 2, "Continuous"),
            Entry(eLineType.Pressfit, Color.SkyBlue, 140, "Continuous"),
            Entry(eLineType.Hole, Color.White, 7, "Continuous"),
            Entry(eLineType.Sink, Color.SteelBlue, 150, "Continuous"),
            Entry(eLineType.Transfer, Color.Silver, 9, "Continuous")
        };

        #endregion

        #region Methods

        /// <summary>Screen colour of a line category.</summary>
        public static Color GetColor(eLineType type)
        {
            return Find(type).Color;
        }

        /// <summary>DXF colour index of a line category, as text.</summary>
        public static string GetColorIndex(eLineType type)
        {
            return Find(type).ColorIndex;
        }

        private static LineTypeSettings Find(eLineType type)
        {
            return _lineTypes.First(l => l.LineType == type);
        }

        private static LineTypeSettings Entry(eLineType type, Color color, int iColorIndex, string sPatternName)
        {
            return new LineTypeSettings { LineType = type, Color = color, ColorIntegerIndex = iColorIndex, PatternName = sPatternName };
        }

        #endregion
    }
}
