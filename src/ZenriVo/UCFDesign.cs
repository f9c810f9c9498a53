/*
 * A WinForms user control that keeps design-view state, including a click counter, two reference
 * planes, a camera, a table of display modes and a set of input text boxes, and declares many
 * events for its host to subscribe to. The shown methods raise three of those events. Each raise
 * is skipped when no handler is attached, so firing with no subscribers does nothing.
 * UpdateStatusBar re-raises the status-bar event with the arguments held in a field, not with
 * fresh ones.
 */
using System.ComponentModel;
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using UnfoldFileFormat;
using UnfoldFileProcessing;
using UnfoldSettings;
namespace ZenriVo;
public partial class UCFDesign : UserControl
{
    private int iClickNb;

    /// <summary>
    /// A plane through the origin whose normal is the Z axis, so it lies in the X and Y directions.
    /// </summary>
    private Plane xyPlane = new Plane(Point3D.origin, Vector3D.AxisZ);

    /// <summary>
    /// A plane through the origin whose normal is the Y axis, so it spans the X and Z directions.
    /// </summary>
    private Plane xzPlane = new Plane(Point3D.origin, Vector3D.AxisY);

    private bool bCtrlKey;

    private Camera camera = new Camera();

    private bool AllowSetWidthHeight;

    private IContainer components = null;

    private bool _RotateToFace;

    /// <summary>
    /// A lookup of nine viewer display modes, indexable from 0 to 8; Technical appears at both
    /// index 4 and index 8, so those two indices give the same mode.
    /// </summary>
    private displayType[] _lDisplayTypes = new displayType[9]
    {
        displayType.Wireframe,
        displayType.HiddenLines,
        displayType.Rendered,
        displayType.Shaded,
        displayType.Technical,
        displayType.BlackShaded,
        displayType.BlackHiddenLines,
        displayType.BlackWireframe,
        displayType.Technical
    };

    private UnfoldSettings.ResetEventArgs resetArgs;

    private UnfoldSettings.StatusBarEventArgs statusBarArgs;

    private UnfoldSettings.ParameterCompatibilityChangedEventArgs _compatibilityChangedArgs;

    private string sAngleUnit;

    private string sMeasureUnit;

    private bool bDialogBoxIsDisplayed;

    private DesignViewport vDesignViewport;

    private TextBox textBoxExtrusionLevel;

    private TextBox textBoxExtrusionAngle;

    private TextBox textBoxExtrusionOffset1;

    private TextBox textBoxExtrusionOffset2;

    private TextBox textBoxCreationWidth;

    private TextBox textBoxCreationHeight;

    private TextBox tbBoundMeasure;

    private TextBox textBoxEdit1;

    private TextBox textBoxEdit0;

    private CustomTextBox textBoxSmoothCornerRadius;

    private CustomTextBox textBoxChamfer1;

    private CustomTextBox textBoxChamfer0;

    private CustomTextBox textBoxGrugeage1;

    private CustomTextBox textBoxGrugeage0;

    private CustomTextBox textBoxNotch2;

    private CustomTextBox textBoxNotch1;

    private CustomTextBox textBoxNotch0;

    public event UnfoldSettings.FoldProcessEventHandler FoldProcess;

    public event UnfoldSettings.ResetEventHandler resetProcess;

    public event UnfoldSettings.StatusBarEventHandler statusBar;

    public event UnfoldSettings.StatusBarEventHandler progressBarComputing;

    public event UnfoldSettings.ParameterCompatibilityChangedEventHandler ParametersCompatibilityChanged;

    public event UnfoldSettings.VisibilityEventHandler LTRToolBarVisibilityChanged;

    public event UnfoldSettings.VisibilityEventHandler LTRStartModeVisibilityChanged;

    public event UnfoldSettings.VisibilityEventHandler LTRDesignModeVisibilityChanged;

    public event UnfoldSettings.VisibilityEventHandler LTRProfilModeVisibilityChanged;

    public event UnfoldSettings.VisibilityEventHandler LTREditModeVisibilityChanged;

    public event EditRadiusEventHandler EditRadiusChanged;

    public event UnfoldSettings.EditRadiusItemChangedEventHandler EditRadiusItemChanged;

    public event UnfoldSettings.ExecuteComputeEditRadiusSuggestedEventHandler ComputeEditRadiusSuggestedChanged;

    public event UnfoldSettings.VisibilityEventHandler LTRTrimModeVisibilityChanged;

    public event UnfoldSettings.WarningBordMiniEventHandler WarningBordMiniChanged;

    public event UnfoldSettings.Import3DFileEventHandler Import3DFileChanged;

    public event UnfoldSettings.Import3DFileListEventHandler Import3DFileListChanged;

    public event UnfoldSettings.VoidEventHandler Import3DProfilesChanged;

    public event UnfoldSettings.ObjectWidthEventHandler LTRObjectWidthChanged;

    public event UnfoldSettings.ObjectWidthEventHandler LTRProfilRepetitionChanged;

    public event UnfoldSettings.ToolbarVisibilityEventHandler LTRToolbarIconsVisibilityChanged;

    public event UnfoldSettings.ResetEventHandler LTRProfilModeESCClicked;

    public event UnfoldSettings.SettingsModifiedEventHandler SettingsModified;

    public event UnfoldSettings.VoidEventHandler ProcessUnfold;

    public event UnfoldSettings.ButtonEventHandler _ButtonChanged;

    /// <summary>
    /// Invokes FoldProcess with the caller's args only when at least one handler is subscribed;
    /// with none, the call returns without effect.
    /// </summary>
    public void OnFoldProcess(BoolEventArgs args)
    {
        if (this.FoldProcess != null)
        {
            this.FoldProcess(args);
        }
    }

    /// <summary>
    /// The parameter shares its name with the resetArgs field and shadows it, so the event receives
    /// the caller's argument, not the stored field.
    /// </summary>
    public void OnReset(ResetEventArgs resetArgs)
    {
        if (this.resetProcess != null)
        {
            this.resetProcess(resetArgs);
        }
    }

    /// <summary>
    /// Same guarded pattern as OnFoldProcess: the statusBar event fires only if something has
    /// subscribed to it.
    /// </summary>
    public void OnStatusBarChange(StatusBarEventArgs args)
    {
        if (this.statusBar != null)
        {
            this.statusBar(args);
        }
    }

    /// <summary>
    /// Re-raises the status-bar event with whatever statusBarArgs currently holds; nothing shown
    /// assigns that field, so handlers may receive null unless it is set elsewhere first.
    /// </summary>
    public void UpdateStatusBar()
    {
        this.OnStatusBarChange(this.statusBarArgs);
    }
}
