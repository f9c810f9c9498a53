// Plain stand-in for devDept Eyeshot, written from its callers.
using System;
using System.ComponentModel;

namespace devDept.Eyeshot
{
    #region WorkUnit

    /// <summary>
    /// A piece of work the control runs either synchronously (<see cref="Environment.DoWork(WorkUnit)"/>)
    /// or on a <see cref="BackgroundWorker"/> (<see cref="Environment.StartWork(WorkUnit)"/>).
    /// </summary>
    public abstract partial class WorkUnit
    {
        /// <summary>
        /// Text the work leaves for the user (warnings); null when there is none.
        /// </summary>
        public string Log { get; protected set; }

        /// <summary>
        /// The work itself. <paramref name="worker"/> and <paramref name="doWorkEventArgs"/> are null when run synchronously.
        /// </summary>
        protected virtual void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
        }

        /// <summary>
        /// Called on the UI thread once the work has finished without error or cancellation.
        /// </summary>
        protected virtual void WorkCompleted(Environment environment)
        {
        }

        /// <summary>
        /// Runs the work synchronously on the calling thread.
        /// </summary>
        public void DoWork()
        {
            DoWork(null, null);
        }

        /// <summary>
        /// Reports progress (done of total) with a label to the worker; ignored without a worker.
        /// </summary>
        protected void UpdateProgress(int done, int total, string text, BackgroundWorker worker)
        {
            UpdateProgress(done, total, text, worker, true);
        }

        /// <summary>
        /// Reports progress (done of total) to the worker; the label is sent along when <paramref name="bShowText"/> is true.
        /// </summary>
        protected void UpdateProgress(int done, int total, string text, BackgroundWorker worker, bool bShowText)
        {
            if (worker == null || !worker.WorkerReportsProgress)
            {
                return;
            }
            int iPercent = total > 0 ? Math.Max(0, Math.Min(100, (int)(100L * done / total))) : 0;
            worker.ReportProgress(iPercent, bShowText ? text : null);
        }

        /// <summary>
        /// True when cancellation was asked for; then marks the run as cancelled.
        /// </summary>
        protected bool Cancelled(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            if (worker == null || !worker.CancellationPending)
            {
                return false;
            }
            if (doWorkEventArgs != null)
            {
                doWorkEventArgs.Cancel = true;
            }
            return true;
        }

        /// <summary>
        /// Runs <see cref="DoWork(BackgroundWorker, DoWorkEventArgs)"/> for the control.
        /// </summary>
        internal void RunWork(BackgroundWorker worker, DoWorkEventArgs e)
        {
            DoWork(worker, e);
        }

        /// <summary>
        /// Runs <see cref="WorkCompleted(Environment)"/> for the control.
        /// </summary>
        internal void RunCompleted(Environment env)
        {
            WorkCompleted(env);
        }
    }

    /// <summary>
    /// Background regeneration of a scene's entities, started by AddToScene with RegenOptions.Async.
    /// </summary>
    public partial class Regeneration : WorkUnit
    {
        private readonly EntityList _entities;
        private readonly RegenOptions _options;

        /// <summary>Creates the regeneration of these entities.</summary>
        public Regeneration(EntityList entities, RegenOptions options)
        {
            _entities = entities;
            _options = options;
        }

        /// <summary>Regenerates the entities.</summary>
        protected override void DoWork(BackgroundWorker worker, DoWorkEventArgs doWorkEventArgs)
        {
            _entities.Regen(_options);
        }

        /// <summary>Redraws the control.</summary>
        protected override void WorkCompleted(Environment environment)
        {
            environment.Invalidate();
        }
    }

    #endregion

    #region Event args

    /// <summary>
    /// Arguments naming the work unit an event is about.
    /// </summary>
    public partial class WorkUnitEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for a work unit.
        /// </summary>
        public WorkUnitEventArgs(WorkUnit workUnit)
        {
            WorkUnit = workUnit;
        }

        /// <summary>
        /// The work unit.
        /// </summary>
        public WorkUnit WorkUnit { get; }
    }

    /// <summary>
    /// Arguments of <see cref="Environment.WorkCompleted"/>.
    /// </summary>
    public partial class WorkCompletedEventArgs : WorkUnitEventArgs
    {
        /// <summary>
        /// Creates the arguments for a finished work unit.
        /// </summary>
        public WorkCompletedEventArgs(WorkUnit workUnit) : base(workUnit)
        {
        }
    }

    /// <summary>
    /// Arguments of <see cref="Environment.WorkFailed"/>.
    /// </summary>
    public partial class WorkFailedEventArgs : WorkUnitEventArgs
    {
        /// <summary>
        /// Creates the arguments for a failed work unit.
        /// </summary>
        public WorkFailedEventArgs(WorkUnit workUnit, Exception error) : base(workUnit)
        {
            Error = error;
        }

        /// <summary>
        /// The exception the work threw.
        /// </summary>
        public Exception Error { get; }
    }

    #endregion
}
