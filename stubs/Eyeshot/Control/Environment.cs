// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    using Graphics = System.Drawing.Graphics;

    /// <summary>
    /// The CAD control: holds the scene (entities, layers, blocks, line types), shows it through the camera
    /// of its viewport with System.Drawing, and runs work units.
    /// </summary>
    public partial class Environment : UserControl, ISupportInitialize
    {
        #region Fields

        /// <summary>
        /// The worker that runs the units started with <see cref="StartWork(WorkUnit)"/>.
        /// </summary>
        protected BackgroundWorker backgroundWorker;

        private Block _rootBlock;
        private BlockKeyedCollection _blocks = new BlockKeyedCollection();
        private WorkUnit _runningUnit;
        private int _iProgress = -1;
        private string _sProgressText;

        #endregion

        #region Construction

        /// <summary>
        /// Creates an empty control with one default viewport.
        /// </summary>
        public Environment()
        {
            _rootBlock = new Block("RootBlock");
            _blocks.Add(_rootBlock);
            Layers = new LayerKeyedCollection();
            LineTypes = new LineTypeKeyedCollection();
            Viewports = new List<Viewport>();
            DoubleBuffered = true;
            ResizeRedraw = true;
            SetStyle(ControlStyles.Selectable, true);
            backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            LinkCollections();
            InitViewState();
        }

        /// <summary>
        /// Designer hook (nothing to defer).
        /// </summary>
        public void BeginInit()
        {
        }

        /// <summary>
        /// Designer hook: makes sure a viewport exists.
        /// </summary>
        public void EndInit()
        {
            Invalidate();
        }

        #endregion

        #region Scene data

        /// <summary>
        /// The entities of the scene (those of <see cref="RootBlock"/>).
        /// </summary>
        public EntityList Entities => _rootBlock.Entities;

        /// <summary>
        /// The layers.
        /// </summary>
        public LayerKeyedCollection Layers { get; }

        /// <summary>
        /// The block definitions (the root block among them); a new collection with a root block marked
        /// (SetRootBlock) makes that block the root.
        /// </summary>
        public BlockKeyedCollection Blocks
        {
            get { return _blocks; }
            set
            {
                _blocks = value ?? new BlockKeyedCollection();
                if (_blocks.RootBlockName != null && _blocks[_blocks.RootBlockName] != null)
                {
                    _rootBlock = _blocks[_blocks.RootBlockName];
                }
                LinkCollections();
            }
        }

        /// <summary>
        /// The line types (dash patterns).
        /// </summary>
        public LineTypeKeyedCollection LineTypes { get; }

        /// <summary>
        /// The block holding the scene entities.
        /// </summary>
        public Block RootBlock => _rootBlock;

        /// <summary>
        /// The block being shown (always the root block here).
        /// </summary>
        public Block CurrentBlock => _rootBlock;

        /// <summary>
        /// Removes all entities, blocks, layers and line types.
        /// </summary>
        public void Clear()
        {
            Entities.Clear();
            Blocks.Clear();
            Blocks.Add(_rootBlock);
            Layers.Clear();
            LineTypes.Clear();
            Invalidate();
        }

        /// <summary>
        /// Lets the entity list and the layers reach the blocks and the scene.
        /// </summary>
        private void LinkCollections()
        {
            Entities.Blocks = _blocks;
            Layers.Entities = Entities;
        }

        /// <summary>
        /// Refreshes the bounding boxes of the scene entities.
        /// </summary>
        public void UpdateBoundingBox()
        {
            Entities.UpdateBoundingBox();
        }

        /// <summary>
        /// Min/max corner over the visible entities of <paramref name="ents"/> (an entity list or array; the origin when empty).
        /// </summary>
        public static void EvaluateBoundingBox(object ents, ref Point3D min, ref Point3D max)
        {
            if (!(ents is IEnumerable<Entity> list))
            {
                return;
            }
            BlockKeyedCollection blocks = (ents as EntityList)?.Blocks;
            List<Point3D[]> wires = new List<Point3D[]>();
            foreach (Entity ent in list)
            {
                if (ent != null && ent.Visible)
                {
                    ent.CollectWires(blocks, null, wires);
                }
            }
            min = null;
            max = null;
            Entity.GrowBox(wires, ref min, ref max);
            min = min ?? new Point3D();
            max = max ?? new Point3D();
        }

        /// <summary>
        /// Records the licence key (no licence check happens in the stand-in).
        /// </summary>
        public void Unlock(string key)
        {
            LicenseKey = key;
        }

        /// <summary>
        /// The key given to <see cref="Unlock(string)"/>.
        /// </summary>
        public string LicenseKey { get; private set; }

        #endregion

        #region Work units

        /// <summary>
        /// Raised on the UI thread after a started unit has finished.
        /// </summary>
        public event WorkCompletedEventHandler WorkCompleted;

        /// <summary>
        /// Raised on the UI thread when a started unit threw.
        /// </summary>
        public event WorkFailedEventHandler WorkFailed;

        /// <summary>
        /// Raised on the UI thread when a started unit was cancelled.
        /// </summary>
        public event EventHandler WorkCancelled;

        /// <summary>
        /// True while a unit runs on the background worker.
        /// </summary>
        public bool IsBusy => backgroundWorker.IsBusy;

        /// <summary>
        /// Runs a unit synchronously on the calling thread, then calls its WorkCompleted(this).
        /// </summary>
        public void DoWork(WorkUnit workUnit)
        {
            workUnit.RunWork(null, null);
            workUnit.RunCompleted(this);
        }

        /// <summary>
        /// Starts a unit on the background worker; the events follow on the UI thread.
        /// </summary>
        public void StartWork(WorkUnit workUnit)
        {
            if (backgroundWorker.IsBusy)
            {
                throw new EyeshotException("A work unit is already running.");
            }
            _runningUnit = workUnit;
            _iProgress = 0;
            _sProgressText = null;
            backgroundWorker.RunWorkerAsync(workUnit);
        }

        /// <summary>
        /// Asks the running unit to stop.
        /// </summary>
        public void CancelWork()
        {
            if (backgroundWorker.IsBusy)
            {
                backgroundWorker.CancelAsync();
            }
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ((WorkUnit)e.Argument).RunWork((BackgroundWorker)sender, e);
        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _iProgress = e.ProgressPercentage;
            if (e.UserState is string s)
            {
                _sProgressText = s;
            }
            Invalidate();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WorkUnit unit = _runningUnit;
            _runningUnit = null;
            _iProgress = -1;
            _sProgressText = null;
            if (e.Error != null)
            {
                WorkFailed?.Invoke(this, new WorkFailedEventArgs(unit, e.Error));
            }
            else if (e.Cancelled)
            {
                WorkCancelled?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                try
                {
                    unit.RunCompleted(this);
                }
                catch (Exception ex)
                {
                    WorkFailed?.Invoke(this, new WorkFailedEventArgs(unit, ex));
                    return;
                }
                WorkCompleted?.Invoke(this, new WorkCompletedEventArgs(unit));
            }
            Invalidate();
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Handler of <see cref="WorkCompleted"/>.
        /// </summary>
        public delegate void WorkCompletedEventHandler(object sender, WorkCompletedEventArgs e);

        /// <summary>
        /// Handler of <see cref="WorkFailed"/>.
        /// </summary>
        public delegate void WorkFailedEventHandler(object sender, WorkFailedEventArgs e);

        /// <summary>
        /// Handler of <see cref="SelectionChanged"/>.
        /// </summary>
        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

        /// <summary>
        /// Handler of <see cref="ViewChanged"/>.
        /// </summary>
        public delegate void ViewChangedEventHandler(object sender, ViewChangedEventArgs e);

        /// <summary>
        /// How a click in an assembly selects: the top block reference (Branch) or the entity inside (Leaf).
        /// </summary>
        public enum assemblySelectionType
        {
            /// <summary>Top-level item.</summary>
            Branch,
            /// <summary>Innermost entity.</summary>
            Leaf
        }

        /// <summary>
        /// A picked item: the entity and the block references it was reached through (outermost first).
        /// </summary>
        public partial class SelectedItemBase
        {
            /// <summary>
            /// The entity.
            /// </summary>
            public Entity Item { get; set; }

            /// <summary>
            /// The block references leading to the entity, outermost first.
            /// </summary>
            public List<BlockReference> Parents { get; } = new List<BlockReference>();
        }

        /// <summary>
        /// A picked entity.
        /// </summary>
        public partial class SelectedItem : SelectedItemBase
        {
            /// <summary>
            /// Creates an item from its parents (may be null) and the entity.
            /// </summary>
            public SelectedItem(IEnumerable<BlockReference> parents, Entity item)
            {
                if (parents != null)
                {
                    Parents.AddRange(parents);
                }
                Item = item;
            }
        }

        /// <summary>
        /// A picked face of an entity.
        /// </summary>
        public partial class SelectedFace : SelectedItem
        {
            /// <summary>
            /// Creates a face item.
            /// </summary>
            public SelectedFace(IEnumerable<BlockReference> parents, Entity item, int index) : base(parents, item)
            {
                Index = index;
            }

            /// <summary>
            /// Index of the face in its entity.
            /// </summary>
            public int Index { get; }
        }

        /// <summary>
        /// Arguments of <see cref="SelectionChanged"/>.
        /// </summary>
        public partial class SelectionChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Creates the arguments.
            /// </summary>
            public SelectionChangedEventArgs(List<SelectedItem> addedItems)
            {
                AddedItems = addedItems;
            }

            /// <summary>
            /// Items that became selected.
            /// </summary>
            public List<SelectedItem> AddedItems { get; }
        }

        /// <summary>
        /// Arguments of <see cref="ViewChanged"/>.
        /// </summary>
        public partial class ViewChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Creates the arguments.
            /// </summary>
            public ViewChangedEventArgs(viewType viewType)
            {
                ViewType = viewType;
            }

            /// <summary>
            /// The standard view set, or Other after free navigation.
            /// </summary>
            public viewType ViewType { get; }
        }

        /// <summary>
        /// What <see cref="DrawOverlay(DrawSceneParams)"/> receives while painting.
        /// </summary>
        public partial class DrawSceneParams
        {
            /// <summary>
            /// Creates the parameters.
            /// </summary>
            public DrawSceneParams(Viewport viewport, Graphics graphics)
            {
                Viewport = viewport;
                Graphics = graphics;
            }

            /// <summary>
            /// The viewport being painted.
            /// </summary>
            public Viewport Viewport { get; }

            /// <summary>
            /// The surface drawn on.
            /// </summary>
            public Graphics Graphics { get; }
        }

        #endregion
    }
}
