/*
 * Builds a tree of observer nodes in which each node knows its parent and keeps its children in
 * insertion order. Passing a parent to a constructor attaches the new node through AddChild. The
 * subclasses add no behaviour, except that ObserverInstanceTarget records a class ID,
 * ObjectID.Null by default.
 */
using System.Collections.Generic;

namespace VELNENEX.Core.Resource
{
	public class ObserverTarget
	{
		public ObserverTarget Parent;
		public ObserverTarget() : this(null) {}
		public LinkedList<ObserverTarget> Childs = new LinkedList<ObserverTarget>();

		public ObserverTarget(ObserverTarget parent)
		{
			if (parent != null) {
				parent.AddChild(this);
			}
		}

		public delegate void TargetChangedEventHandler(ObserverTarget sender);
		public event TargetChangedEventHandler TargetChanged;

		public void AddChild(ObserverTarget child)
		{
			if (child != null) {
				Childs.AddLast(child);
				// Setting Parent here keeps both links in step, whichever side starts the attach.
				child.Parent = this;
			}
		}

		/// <summary>
		/// Notifies only this node's subscribers; nothing is passed on to the parent or the
		/// children.
		/// </summary>
		public void OnTargetChanged()
		{
			if (TargetChanged != null) {
				TargetChanged.Invoke(this);
			}
		}
	}

	public class ObserverNameTarget : ObserverTarget
	{
		public ObserverNameTarget() : this(null) {}
		public ObserverNameTarget(ObserverTarget parent) : base(parent) {}
	};

	public class ObserverTypeTarget : ObserverTarget
	{
		public ObserverTypeTarget() : this(null) {}
		public ObserverTypeTarget(ObserverTarget parent) : base(parent) {}
	};

	public class ObserverInstanceTarget : ObserverTarget
	{
		public ObserverInstanceTarget() : this(null, ObjectID.Null) {}
		public ObserverInstanceTarget(ObserverTarget parent, ObjectID classID) : base(parent)
		{
			ClassID = classID;
		}
		public ObjectID ClassID;
	};

	public class ObserverKeyValueTarget : ObserverTarget
	{
		public ObserverKeyValueTarget() : this(null) {}
		public ObserverKeyValueTarget(ObserverTarget parent) : base(parent) {}
	};
}
