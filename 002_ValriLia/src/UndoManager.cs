using System;
using System.Collections.Generic;

namespace ValriLia
{
    /// <summary>
    /// The editor's one undo history. Entries (IUndoRedo) are added by the Undoable* records; Undo
    /// moves the last entry to the redo list, Redo replays it and puts it back. A new entry clears
    /// the redo list. IsUndoEnable and IsIniting are read by the callers before they record.
    /// </summary>
    public static class UndoManager
    {
        /// <summary>
        /// Upper bound on the entries kept; the oldest are disposed beyond it.
        /// </summary>
        private const int MaxUndoCount = 100;

        private static bool isUndoEnable = true;
        private static bool isRedoing;
        private static readonly List<IUndoRedo> undoList = new List<IUndoRedo>();
        private static readonly List<IUndoRedo> redoList = new List<IUndoRedo>();

        /// <summary>
        /// False while a change must not be recorded (during an undo or redo, or while a record
        /// collects several edits).
        /// </summary>
        public static bool IsUndoEnable
        {
            get { return isUndoEnable; }
            set { isUndoEnable = value; }
        }

        /// <summary>
        /// True while a design, page or element is being built or loaded.
        /// </summary>
        public static bool IsIniting { get; set; }

        /// <summary>
        /// While true, a change of the same property of the same object as the last entry joins that
        /// entry (a slider drag or typing is one step), and so does a repeat of a step that may be
        /// merged (UndoableAction's RedoCanMerge and UndoCanMerge). It is set after such an entry and
        /// turned off by the editors when they lose focus, by any other entry, and by Undo, Redo and
        /// ClearAll.
        /// </summary>
        public static bool isMerge;

        public static List<IUndoRedo> UndoList
        {
            get { return undoList; }
        }

        public static List<IUndoRedo> RedoList
        {
            get { return redoList; }
        }

        public static bool CanUndo
        {
            get { return undoList.Count > 0; }
        }

        public static bool CanRedo
        {
            get { return redoList.Count > 0; }
        }

        public static void Add(IUndoRedo action)
        {
            if (action == null)
                return;
            if (isRedoing)
            {
                // A replayed entry puts itself back; it must stand only once.
                if (undoList.Count == 0 || undoList[undoList.Count - 1] != action)
                    undoList.Add(action);
                return;
            }
            UndoableProperty property = action as UndoableProperty;
            if (isMerge && property != null && undoList.Count > 0)
            {
                UndoableProperty last = undoList[undoList.Count - 1] as UndoableProperty;
                if (last != null && last != property && last.ParentObject == property.ParentObject && last.PropertyName == property.PropertyName)
                {
                    last.NewValue = property.NewValue;
                    ClearRedo();
                    return;
                }
            }
            UndoableAction step = action as UndoableAction;
            bool mergeable = step != null && step.RedoCanMerge && step.UndoCanMerge;
            if (isMerge && mergeable && undoList.Count > 0)
            {
                // Repeated steps (a layer moved up or down key by key) fold into the last one:
                // redo runs both in order, undo reverses both in the opposite order.
                UndoableAction last = undoList[undoList.Count - 1] as UndoableAction;
                if (last != null && last != step && last.RedoCanMerge && last.UndoCanMerge)
                {
                    Action redo1 = last.ExecuteDelegate, redo2 = step.ExecuteDelegate;
                    Action undo1 = last.UnexecuteDelegate, undo2 = step.UnexecuteDelegate;
                    last.ExecuteDelegate = () => { if (redo1 != null) redo1(); if (redo2 != null) redo2(); };
                    last.UnexecuteDelegate = () => { if (undo2 != null) undo2(); if (undo1 != null) undo1(); };
                    ClearRedo();
                    return;
                }
            }
            if (undoList.Count == 0 || undoList[undoList.Count - 1] != action)
                undoList.Add(action);
            isMerge = property != null || mergeable;
            ClearRedo();
            while (undoList.Count > MaxUndoCount)
            {
                IUndoRedo oldest = undoList[0];
                // Disposed while still listed, so IsCanDispose counts this entry too.
                oldest.Dispose(true);
                undoList.RemoveAt(0);
            }
        }

        public static void Undo()
        {
            isMerge = false;
            if (undoList.Count == 0)
                return;
            IUndoRedo action = undoList[undoList.Count - 1];
            undoList.RemoveAt(undoList.Count - 1);
            bool enable = isUndoEnable;
            isUndoEnable = false;
            try
            {
                action.Undo();
            }
            finally
            {
                isUndoEnable = enable;
            }
            redoList.Add(action);
        }

        public static void Redo()
        {
            isMerge = false;
            if (redoList.Count == 0)
                return;
            IUndoRedo action = redoList[redoList.Count - 1];
            redoList.RemoveAt(redoList.Count - 1);
            bool enable = isUndoEnable;
            isUndoEnable = false;
            isRedoing = true;
            try
            {
                action.Redo();
            }
            finally
            {
                isRedoing = false;
                isUndoEnable = enable;
            }
            // Records that do not put themselves back are put back here.
            if (undoList.Count == 0 || undoList[undoList.Count - 1] != action)
                undoList.Add(action);
            isMerge = false;
        }

        /// <summary>
        /// Forgets the whole history, disposing each entry (oldest first).
        /// </summary>
        public static void ClearAll()
        {
            isMerge = false;
            ClearRedo();
            while (undoList.Count > 0)
            {
                undoList[0].Dispose(true);
                undoList.RemoveAt(0);
            }
        }

        /// <summary>
        /// How many entries (undo and redo) still hold the object; a group is released only when
        /// no more than the entry being disposed holds it.
        /// </summary>
        public static int IsCanDispose(object target)
        {
            int count = 0;
            foreach (IUndoRedo action in undoList)
            {
                if (Holds(action, target))
                    count++;
            }
            foreach (IUndoRedo action in redoList)
            {
                if (Holds(action, target))
                    count++;
            }
            return count;
        }

        private static bool Holds(IUndoRedo action, object target)
        {
            if (action is UndoableProperty)
                return (action as UndoableProperty).ParentObject == target;
            if (action is UndoablePropertys)
                return (action as UndoablePropertys).ParentObject == target;
            if (action is UndoableObjectsPropertys)
                return (action as UndoableObjectsPropertys).ParentObject == target;
            if (action is UndoableLayersMovePropertys)
                return (action as UndoableLayersMovePropertys).ParentObject == target;
            if (action is UndoableContainerBaseAction)
                return (action as UndoableContainerBaseAction).Item == target;
            if (action is UndoablePaperAction)
                return (action as UndoablePaperAction).Item == target;
            return false;
        }

        private static void ClearRedo()
        {
            while (redoList.Count > 0)
            {
                redoList[0].Dispose(true);
                redoList.RemoveAt(0);
            }
        }
    }
}
