/*
 * Checks the shared undo manager. Changes made inside one grouping undo and redo as a unit. After
 * an Undo, redo stays available until a new change is registered. The posted notifications arrive
 * in the order the test expects. The manager is a single shared instance, so its actions are
 * cleared first, and the observer is removed at the end.
 */
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using Xunit;

namespace StopMotionStudio.Tests
{
	public class CoreConfigTests
	{
		int position;
		readonly List<string> posted = new List<string>();

		// A change that registers its opposite, as the frame editor's MoveFrames and the painter's strokes do.
		void Move(int delta)
		{
			position += delta;
			// Undo runs this closure, which calls Move again and so registers the opposite change
			// once more; the Redo back to 3 relies on that.
			CAUndoManager.Instance.prepareWithInvocationTarget("Move", () => Move(-delta));
		}

		[Fact]
		public void UndoGroupsSwapBetweenTheStacksANewChangeClearsRedoAndEveryChangeIsPosted()
		{
			var undo = CAUndoManager.Instance;
			undo.RemoveAllActions();
			foreach (string name in new[] { "CAUndoManagerWillCloseUndoGroupNotification", "CAUndoManagerDidUndoChangeNotification", "CAUndoManagerDidRedoChangeNotification" })
			{
				CANotificationManager.RegisterObserver(this, name, (s, info) => posted.Add(name.Replace("CAUndoManager", "").Replace("Notification", "")));
			}

			undo.BeginUndoGrouping();
			Move(1);
			Move(2);
			undo.EndUndoGrouping();
			undo.Undo();
			Assert.Equal(0, position);
			Assert.False(undo.CanUndo());

			undo.Redo();
			Assert.Equal(3, position);
			undo.Undo();
			Assert.True(undo.CanRedo());
			Move(4);
			Assert.False(undo.CanRedo());

			undo.RemoveAllActions();
			Assert.False(undo.CanUndo());
			Assert.Equal(new[] { "WillCloseUndoGroup", "DidUndoChange", "DidRedoChange", "DidUndoChange", "WillCloseUndoGroup", "DidUndoChange" }, posted);
			CANotificationManager.UnregisterObserver(this);
		}
	}
}
