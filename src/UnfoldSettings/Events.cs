using System;
using System.Collections.Generic;

namespace UnfoldSettings
{
    #region Event arguments

    /// <summary>
    /// Event data holding one flag.
    /// </summary>
    public class BoolEventArgs : EventArgs
    {
        /// <summary>Creates the data with its flag.</summary>
        public BoolEventArgs(bool bValue)
        {
            value = bValue;
        }

        /// <summary>The flag.</summary>
        public bool value { get; set; }
    }

    /// <summary>
    /// Event data holding one integer.
    /// </summary>
    public class IntEventArgs : EventArgs
    {
        /// <summary>Creates the data with its value.</summary>
        public IntEventArgs(int iValue)
        {
            value = iValue;
        }

        /// <summary>The value.</summary>
        public int value { get; set; }
    }

    /// <summary>
    /// Event data holding one text (a file name, a radius name, a warning).
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        /// <summary>Creates empty data.</summary>
        public StringEventArgs()
        {
        }

        /// <summary>Creates the data with its text.</summary>
        public StringEventArgs(string sValue)
        {
            _sValue = sValue;
        }

        /// <summary>The text.</summary>
        public string _sValue { get; set; }
    }

    /// <summary>
    /// Event data holding a list of texts (file names, block names).
    /// </summary>
    public class ListStringEventArgs : EventArgs
    {
        /// <summary>Creates empty data.</summary>
        public ListStringEventArgs()
        {
            _sValue = new List<string>();
        }

        /// <summary>Creates the data with its list.</summary>
        public ListStringEventArgs(List<string> lValue)
        {
            _sValue = lValue;
        }

        /// <summary>The texts.</summary>
        public List<string> _sValue { get; set; }
    }

    /// <summary>
    /// Event data telling whether a toolbar or panel is shown.
    /// </summary>
    public class VisibilityEventArgs : EventArgs
    {
        /// <summary>Creates data with visibility false.</summary>
        public VisibilityEventArgs()
        {
        }

        /// <summary>Creates the data with its visibility.</summary>
        public VisibilityEventArgs(bool bVisibility)
        {
            visibility = bVisibility;
        }

        /// <summary>True when shown.</summary>
        public bool visibility { get; set; }
    }

    /// <summary>
    /// Event data of the toolbar icons set to show (a ModeType or toolbar value).
    /// </summary>
    public class ToolbarVisibilityEventArgs : EventArgs
    {
        /// <summary>Which icons are shown.</summary>
        public int visibility { get; set; }
    }

    /// <summary>
    /// Status bar message: MessageName is a resource key (or a plain text when no key matches), Parameters fill
    /// its placeholders, position is the cursor text and iComputing a progress value in percent.
    /// </summary>
    public class StatusBarEventArgs : EventArgs
    {
        /// <summary>Resource key of the message.</summary>
        public string MessageName { get; set; }

        /// <summary>Cursor position text.</summary>
        public string position { get; set; }

        /// <summary>Progress in percent (0: none).</summary>
        public int iComputing { get; set; }

        /// <summary>Values for the placeholders of the message.</summary>
        public object[] Parameters { get; set; }
    }

    /// <summary>
    /// Event data of a reset request.
    /// </summary>
    public class ResetEventArgs : EventArgs
    {
        /// <summary>True to reset.</summary>
        public bool bReset { get; set; }
    }

    /// <summary>
    /// Event data telling whether the current parameters suit the part.
    /// </summary>
    public class ParameterCompatibilityChangedEventArgs : EventArgs
    {
        /// <summary>True when the parameters are compatible.</summary>
        public bool bAreParametersCompatible { get; set; }
    }

    /// <summary>
    /// Event data of the object width typed in the profile mode.
    /// </summary>
    public class ObjectWidthEventArgs : EventArgs
    {
        /// <summary>The width text.</summary>
        public string width { get; set; }
    }

    #endregion

    #region Delegates

    /// <summary>Handles a visibility change.</summary>
    public delegate void VisibilityEventHandler(VisibilityEventArgs e);

    /// <summary>Handles a status bar message.</summary>
    public delegate void StatusBarEventHandler(StatusBarEventArgs e);

    /// <summary>Handles the start or end of a fold process.</summary>
    public delegate void FoldProcessEventHandler(BoolEventArgs e);

    /// <summary>Handles the start or end of an unfold process.</summary>
    public delegate void UnfoldProcessEventHandler(BoolEventArgs e);

    /// <summary>Handles a flag change.</summary>
    public delegate void BoolEventHandler(BoolEventArgs e);

    /// <summary>Handles enabling the tabs.</summary>
    public delegate void TabOSEventHandler(BoolEventArgs e);

    /// <summary>Handles an integer change.</summary>
    public delegate void IntEventHandler(IntEventArgs e);

    /// <summary>Handles a reset request.</summary>
    public delegate void ResetEventHandler(ResetEventArgs e);

    /// <summary>Handles a parameter compatibility change.</summary>
    public delegate void ParameterCompatibilityChangedEventHandler(ParameterCompatibilityChangedEventArgs e);

    /// <summary>Handles the change of the edited radius item.</summary>
    public delegate void EditRadiusItemChangedEventHandler(StringEventArgs e);

    /// <summary>Handles a minimal flange warning.</summary>
    public delegate void WarningBordMiniEventHandler(StringEventArgs e);

    /// <summary>Handles a request to import one 3D file.</summary>
    public delegate void Import3DFileEventHandler(StringEventArgs e);

    /// <summary>Handles a request to import several 3D files.</summary>
    public delegate void Import3DFileListEventHandler(ListStringEventArgs e);

    /// <summary>Handles a change of the selected blocks of the viewport.</summary>
    public delegate void ViewportSelectionEventHandler(ListStringEventArgs e);

    /// <summary>Handles an object width change.</summary>
    public delegate void ObjectWidthEventHandler(ObjectWidthEventArgs e);

    /// <summary>Handles a toolbar icons change.</summary>
    public delegate void ToolbarVisibilityEventHandler(ToolbarVisibilityEventArgs e);

    /// <summary>Handles an event without data.</summary>
    public delegate void VoidEventHandler();

    /// <summary>Handles a change of the settings.</summary>
    public delegate void SettingsModifiedEventHandler();

    /// <summary>Handles a request to compute the suggested radii.</summary>
    public delegate void ExecuteComputeEditRadiusSuggestedEventHandler();

    /// <summary>Handles the state change of a toolbar button.</summary>
    public delegate void ButtonEventHandler(string sButtonName, bool bState);

    #endregion
}
