using System;
using System.Collections.Generic;
using calvirix.stopmotionstudio.log;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.Util
{
    /// <summary>
    /// Keeps the undo and redo stacks of undo groups. A registration made while undoing lands on
    /// the redo stack and one made while redoing on the undo stack, so an action that registers
    /// its opposite can be undone and redone in turn. A group keeps its ID across undo and redo.
    /// The three CAUndoManager*Notification names are posted after the stacks have changed.
    /// </summary>
    public class CAUndoManager
    {
        private const string WillCloseUndoGroupNotification = "CAUndoManagerWillCloseUndoGroupNotification";
        private const string DidUndoChangeNotification = "CAUndoManagerDidUndoChangeNotification";
        private const string DidRedoChangeNotification = "CAUndoManagerDidRedoChangeNotification";

        public static CAUndoManager Instance { get; } = new CAUndoManager();

        class UndoGroup
        {
            public string ID;
            public string ActionName;
            public List<Action> Actions = new List<Action>();
        }

        private readonly List<UndoGroup> mUndoStack = new List<UndoGroup>();
        private readonly List<UndoGroup> mRedoStack = new List<UndoGroup>();

        // The group registrations go to while undoing, redoing or inside Begin/EndUndoGrouping.
        private UndoGroup mOpenGroup;
        private int mGroupingLevel;
        private bool mIsUndoing;
        private bool mIsRedoing;

        /// <summary>
        /// Registers the action that undoes a change and returns the ID of the group it joined.
        /// A new change (not made by undo or redo) clears the redo stack.
        /// </summary>
        public string prepareWithInvocationTarget(string actionName, Action undo)
        {
            if (mOpenGroup != null)
            {
                mOpenGroup.Actions.Add(undo);
                return mOpenGroup.ID;
            }

            var group = new UndoGroup() { ID = Guid.NewGuid().ToString(), ActionName = actionName };
            group.Actions.Add(undo);
            mUndoStack.Add(group);
            mRedoStack.Clear();
            CANotificationManager.PostNotification(this, WillCloseUndoGroupNotification, null);
            return group.ID;
        }

        public void BeginUndoGrouping()
        {
            if (mGroupingLevel == 0 && mOpenGroup == null)
            {
                mOpenGroup = new UndoGroup() { ID = Guid.NewGuid().ToString() };
            }
            mGroupingLevel++;
        }

        /// <summary>
        /// Closing the outermost group puts it on the undo stack, unless nothing was registered.
        /// </summary>
        public void EndUndoGrouping()
        {
            if (mGroupingLevel == 0)
            {
                return;
            }
            mGroupingLevel--;
            if (mGroupingLevel > 0 || mIsUndoing || mIsRedoing)
            {
                return;
            }
            var group = mOpenGroup;
            mOpenGroup = null;
            if (group.Actions.Count > 0)
            {
                mUndoStack.Add(group);
                mRedoStack.Clear();
                CANotificationManager.PostNotification(this, WillCloseUndoGroupNotification, null);
            }
        }

        public bool CanUndo()
        {
            return mUndoStack.Count > 0;
        }

        public bool CanRedo()
        {
            return mRedoStack.Count > 0;
        }

        /// <summary>
        /// Runs the last group's actions, newest first; what they register becomes the redo group.
        /// </summary>
        public void Undo()
        {
            if (!CanUndo())
            {
                return;
            }
            UndoGroup group = mUndoStack[mUndoStack.Count - 1];
            mUndoStack.RemoveAt(mUndoStack.Count - 1);
            DLog.Debug("Undo " + group.ActionName);

            UndoGroup redoGroup = Run(group, true);
            if (redoGroup.Actions.Count > 0)
            {
                mRedoStack.Add(redoGroup);
            }
            CANotificationManager.PostNotification(this, DidUndoChangeNotification, null);
        }

        /// <summary>
        /// Runs the last redo group's actions, newest first; what they register goes back on the
        /// undo stack without clearing the redo stack.
        /// </summary>
        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }
            UndoGroup group = mRedoStack[mRedoStack.Count - 1];
            mRedoStack.RemoveAt(mRedoStack.Count - 1);
            DLog.Debug("Redo " + group.ActionName);

            UndoGroup undoGroup = Run(group, false);
            if (undoGroup.Actions.Count > 0)
            {
                mUndoStack.Add(undoGroup);
            }
            CANotificationManager.PostNotification(this, DidRedoChangeNotification, null);
        }

        private UndoGroup Run(UndoGroup group, bool undoing)
        {
            var collected = new UndoGroup() { ID = group.ID, ActionName = group.ActionName };
            UndoGroup previousGroup = mOpenGroup;
            mOpenGroup = collected;
            mIsUndoing = undoing;
            mIsRedoing = !undoing;
            try
            {
                for (int i = group.Actions.Count - 1; i >= 0; i--)
                {
                    group.Actions[i]();
                }
            }
            finally
            {
                mIsUndoing = false;
                mIsRedoing = false;
                mOpenGroup = previousGroup;
            }
            return collected;
        }

        public void RemoveAllActions()
        {
            mUndoStack.Clear();
            mRedoStack.Clear();
            CANotificationManager.PostNotification(this, DidUndoChangeNotification, null);
        }

        /// <summary>
        /// The ID of the group the next Undo would run, or null when there is none.
        /// </summary>
        public string CurrentUndoID()
        {
            return CanUndo() ? mUndoStack[mUndoStack.Count - 1].ID : null;
        }

        public void RemoveUndoForID(string undoID)
        {
            mUndoStack.RemoveAll(g => g.ID == undoID);
        }

        public void RemoveRedoForID(string undoID)
        {
            mRedoStack.RemoveAll(g => g.ID == undoID);
        }
    }
}
