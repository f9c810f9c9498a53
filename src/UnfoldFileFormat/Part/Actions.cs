using System.Collections.Generic;
using System.Linq;

namespace UnfoldFileFormat
{
    /// <summary>
    /// Undo/redo of the part: after each action the modes call ProcSurfaceObjectList.AddObjectToActionsList, which
    /// records a snapshot (deep copy) of the object list. Undo/Redo put back the previous/next snapshot.
    /// </summary>
    public static class Actions
    {
        #region Nested types

        private class Snapshot
        {
            public ActionType Type;
            public string ObjectName;
            public string CurrentBlock;
            public List<ProcSurfaceObject> Objects;
        }

        #endregion

        #region Fields

        private static readonly List<Snapshot> _lHistory = new List<Snapshot>();
        private static int _iCurrent = -1;
        private static List<Snapshot> _lBeforeReset = new List<Snapshot>();

        #endregion

        #region Properties

        /// <summary>Kind of the action the part state comes from (NO_ACTION at the start).</summary>
        public static ActionType CurrentAction
        {
            get { return _iCurrent < 0 ? ActionType.NO_ACTION : _lHistory[_iCurrent].Type; }
        }

        #endregion

        #region Methods

        /// <summary>Restarts the history with the current part as its first state.</summary>
        public static void Init()
        {
            if (_iCurrent >= 0 && _lHistory[_iCurrent].Objects.Count > 0)
            {
                _lBeforeReset = _lHistory.GetRange(0, _iCurrent + 1); // a plane trim resets the view to convert its part again: its history goes on from these
            }
            _lHistory.Clear();
            _iCurrent = -1;
            Record(ActionType.NO_ACTION, null);
        }

        /// <summary>Records the current part after an action; the states that could be redone are dropped. NO_ACTION
        /// (a pull ended by Enter or Escape, a save) records no step after the first: the part is as last recorded.</summary>
        public static void Record(ActionType eType, string sObjectName)
        {
            if (eType == ActionType.NO_ACTION && _iCurrent >= 0)
            {
                return;
            }
            if ((eType == ActionType.AT_PULLMODE_END || eType == ActionType.UNDO) && _iCurrent > 0 && (CurrentAction == ActionType.AT_MULTIPLE_MESH || CurrentAction == ActionType.AT_PULLMODE_END))
            {
                // a flange pulled longer, or the pull as its mode ends (UNDO), is the pull's own step: the pull mode undoes the pull as a whole (inverted fold)
                _iCurrent--;
            }
            if (eType == ActionType.ePlaneTrim && _iCurrent == 0 && CurrentAction == ActionType.NO_ACTION)
            {
                // the plane trim is recorded after the view's reset restarted the history
                _lHistory.Clear();
                _lHistory.AddRange(_lBeforeReset);
                _iCurrent = _lHistory.Count - 1;
            }
            else if (eType == ActionType.ePlaneTrim && CurrentAction == ActionType.ePlaneTrim)
            {
                _iCurrent--; // one step: recorded as the trim starts converting its part again and when the conversion ends, the later replaces the other
            }
            _lHistory.RemoveRange(_iCurrent + 1, _lHistory.Count - _iCurrent - 1);
            _lHistory.Add(new Snapshot
            {
                Type = eType,
                ObjectName = sObjectName,
                CurrentBlock = ProcSurfaceObjectList.CurrentBlock,
                Objects = ProcSurfaceObjectList.ProcSurfObj.Select(o => new ProcSurfaceObject(o)).ToList()
            });
            _iCurrent = _lHistory.Count - 1;
        }

        /// <summary>Puts back the state before the last action; returns its index, -1 when there is nothing to undo.
        /// bClearBlocks: the drawn objects are erased (the caller redraws with RefreshGeometry).</summary>
        public static int Undo(bool bClearBlocks)
        {
            if (_iCurrent <= 0)
            {
                return -1;
            }
            _iCurrent--;
            Restore(_lHistory[_iCurrent], bClearBlocks);
            return _iCurrent;
        }

        /// <summary>Puts back the state after the last undone action; returns its index, -1 when there is nothing to redo.</summary>
        public static int Redo()
        {
            if (_iCurrent >= _lHistory.Count - 1)
            {
                return -1;
            }
            _iCurrent++;
            Restore(_lHistory[_iCurrent], true);
            return _iCurrent;
        }

        private static void Restore(Snapshot snapshot, bool bClearBlocks)
        {
            if (bClearBlocks)
            {
                foreach (ProcSurfaceObject obj in ProcSurfaceObjectList.ProcSurfObj)
                {
                    ProcSurfaceObjectList.EraseObject(obj.ObjectName);
                }
            }
            ProcSurfaceObjectList.ProcSurfObj.Clear();
            ProcSurfaceObjectList.ProcSurfObj.AddRange(snapshot.Objects.Select(o => new ProcSurfaceObject(o)));
            ProcSurfaceObjectList.CurrentBlock = snapshot.CurrentBlock;
            ProcSurfaceObjectList.CleanDrawingAndRefreshList();
        }

        #endregion
    }

    public static partial class ProcSurfaceObjectList
    {
        /// <summary>Records the part after an action of kind eType on object sName (undo/redo).</summary>
        public static void AddObjectToActionsList(string sName, ActionType eType)
        {
            Actions.Record(eType, sName);
        }

        /// <summary>Records the part after an action of kind eType on obj (undo/redo).</summary>
        public static void AddObjectToActionsList(ProcSurfaceObject obj, ActionType eType)
        {
            Actions.Record(eType, obj?.ObjectName);
        }
    }
}
