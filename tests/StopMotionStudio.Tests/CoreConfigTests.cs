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
		string Move(int delta)
		{
			position += delta;
			return CAUndoManager.Instance.prepareWithInvocationTarget("Move", () => Move(-delta));
		}

		CAUndoManager Fresh()
		{
			CAUndoManager.Instance.RemoveAllActions();
			foreach (string name in new[] { "CAUndoManagerWillCloseUndoGroupNotification", "CAUndoManagerDidUndoChangeNotification", "CAUndoManagerDidRedoChangeNotification" })
			{
				CANotificationManager.UnregisterObserver(this, name);
				CANotificationManager.RegisterObserver(this, name, (s, info) => posted.Add(name.Replace("CAUndoManager", "").Replace("Notification", "")));
			}
			return CAUndoManager.Instance;
		}

		[Fact]
		public void UndoAndRedoSwapAChangeBetweenTheStacksAndPostEachStep()
		{
			var undo = Fresh();
			Move(3);
			Assert.True(undo.CanUndo());
			Assert.False(undo.CanRedo());

			undo.Undo();
			Assert.Equal(0, position);
			Assert.False(undo.CanUndo());
			Assert.True(undo.CanRedo());

			undo.Redo();
			Assert.Equal(3, position);
			Assert.True(undo.CanUndo());
			Assert.False(undo.CanRedo());
			Assert.Equal(new[] { "WillCloseUndoGroup", "DidUndoChange", "DidRedoChange" }, posted);
			CANotificationManager.UnregisterObserver(this);
		}

		[Fact]
		public void ANewChangeClearsTheRedoStack()
		{
			var undo = Fresh();
			Move(1);
			undo.Undo();
			Move(2);
			Assert.False(undo.CanRedo());
			undo.Undo();
			Assert.Equal(0, position);
			Assert.False(undo.CanUndo());
			CANotificationManager.UnregisterObserver(this);
		}

		[Fact]
		public void AGroupIsUndoneInOneStepNewestFirst()
		{
			var undo = Fresh();
			var order = new List<int>();
			undo.BeginUndoGrouping();
			undo.prepareWithInvocationTarget("Delete Layer", () => order.Add(1));
			undo.prepareWithInvocationTarget("Delete Layer", () => order.Add(2));
			undo.EndUndoGrouping();
			Assert.Equal(new[] { "WillCloseUndoGroup" }, posted);

			undo.Undo();
			Assert.Equal(new[] { 2, 1 }, order);
			Assert.False(undo.CanUndo());
			CANotificationManager.UnregisterObserver(this);
		}

		[Fact]
		public void AChangeKeepsItsIdAcrossUndoSoItsRedoCanBeRemoved()
		{
			var undo = Fresh();
			string id = Move(5);
			Assert.Equal(id, undo.CurrentUndoID());

			undo.Undo();
			Assert.Null(undo.CurrentUndoID());
			undo.RemoveRedoForID(id);
			Assert.False(undo.CanRedo());
			CANotificationManager.UnregisterObserver(this);
		}
	}
}
