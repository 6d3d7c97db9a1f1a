/*
 * Walks repository objects outward from one or more root IDs, driven by a queue. Each root-taking
 * Traverse overload clears the done set, the remaining queue and the path stack, then seeds the
 * queue through AddRemaining and drains it. Each dequeued ID goes to ContinueTraverse. That method
 * marks the ID done, loads it from the repository and calls the object handler. It then passes the
 * property, the handlers and the descend tests to the property type's _TraverseData. The static
 * Descend* methods are ready-made descend tests with the matching signature. All traversal state
 * lives in the instance, so one context should run one traversal at a time.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using VELNENEX.Core.Types;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
  public class TraverseContext
  {
    /// <summary>
    /// TryGet and TryGetHeader are kept as opposites by their properties, so exactly one is true;
    /// TryGet starts as the active one.
    /// </summary>
    protected bool m_TryGet = true;
    protected bool m_TryGetHeader = false;

    /// <summary>
    /// The three traverse flags are only set by the constructor and are exposed read-only.
    /// </summary>
    protected bool m_TraverseClass = false;
    protected bool m_TraverseParents = false;
    protected bool m_TraverseACL = false;

    protected IRepository m_Repository;

    /// <summary>
    /// Stays null until a Traverse overload with roots runs, and is replaced by a new set on every
    /// such run.
    /// </summary>
    protected HashSet<ObjectID> m_RootObjects;

    public bool ShowDebugInfo = false;

    /// <summary>
    /// Shorthand that turns off class, parent and ACL traversal.
    /// </summary>
    public TraverseContext(IRepository repository) : this(repository, false, false, false) { }

    public TraverseContext(IRepository repository, bool traverseClass, bool traverseParents, bool traverseACL)
    {
      m_Repository = repository;

      // The collections are created once here so each Traverse run can Clear them instead of
      // reallocating.
      m_Done = new HashSet<ObjectID>();
      m_Remaining = new Queue<ObjectID>();
      m_Path = new Stack<string>();

      m_TraverseClass = traverseClass;
      m_TraverseParents = traverseParents;
      m_TraverseACL = traverseACL;

      ShowDebugInfo = false;
    }

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Setting either flag sets the other to its negation; for example, TryGetHeader = false leaves
    /// TryGet true.
    /// </summary>
    public bool TryGet { get => m_TryGet; set { m_TryGet = value; m_TryGetHeader = !value; } }
    public bool TryGetHeader { get => m_TryGetHeader; set { m_TryGetHeader = value; m_TryGet = !value; } }

    public bool TraverseClass { get => m_TraverseClass; }
    public bool TraverseParents { get => m_TraverseParents; }
    public bool TraverseACL { get => m_TraverseACL; }

    public IRepository Repository { get => m_Repository; }

    public HashSet<ObjectID> RootObjects { get => m_RootObjects; }

    #region handling of Done Objects and Remaining Objects queue

    protected HashSet<ObjectID> m_Done;
    protected Queue<ObjectID> m_Remaining;

    #endregion

    #region handling object path - only active when TraverseContext.CollectPath is set to true

    protected Stack<string> m_Path;

    /// <summary>
    /// Gets path of currently processed objects. 1st item in the path is the Root Object, last item is the actual object.
    /// If TraverseContext.CollectPath is not set to true, returns path="".
    /// </summary>
    public string Path
    {
      get
      {
        // Stack.ToArray yields items in pop order, so index 0 is the newest push; looping from the
        // end prints the root first. For example, pushing "A" then "B" gives ["B","A"] and the
        // result " | A | B". An empty stack gives "".
        string[] path = m_Path.ToArray(); // Array of path. The path is: path[last] -> path[first] - last is root element - first is current element.
        string result = "";
        for (int i = path.Length - 1; i >= 0; i--)
        {
          result = result + " | " + path[i];
        }
        return result;
      }
    }

    /// <summary>
    /// While false, PushPath and PopPath do nothing and Path stays "".
    /// </summary>
    public bool CollectPath { get; set; } = false;

    /// <summary>
    /// Calls must be paired with PopPath, and CollectPath must not change in between, or a pop
    /// could find an empty stack.
    /// </summary>
    public void PushPath(string name)
    {
      if (CollectPath)
      {
        m_Path.Push(name);
      }
    }

    public void PopPath()
    {
      if (CollectPath)
      {
        m_Path.Pop();
      }
    }

    #endregion

    /// <summary>
    /// Invalid IDs and IDs already processed are dropped. An ID already waiting in the queue can be
    /// enqueued again, but ContinueTraverse's done check skips the second copy.
    /// </summary>
    public void AddRemaining(ObjectID obj)
    {
      if ((obj.IsValid()) && (!m_Done.Contains(obj)))
      {
        m_Remaining.Enqueue(obj);
      }
    }

    /// <summary>
    /// Processes one ID at most once per run and always returns default(TReturnType); any results
    /// must be gathered through the handlers or the context.
    /// </summary>
    public TReturnType ContinueTraverse<TReturnType, TContextType, TP1, TP2>(ObjectID srcID,
      Type._TraverseObjectHandler<TContextType> objectHandler, Type._DescendTestHandler<TContextType> descendTest,
      Type._DescendTestField<TContextType> descendFieldTest, 
      Type._TraverseHandler<TReturnType, TContextType> handler, TP1 P1, TP2 P2)
      where TContextType : TraverseContext
    {
      if (!m_Done.Contains(srcID))
      {
        // The ID is marked done before loading, so an ID that is not found is not retried, and a
        // cycle that leads back to it stops here.
        m_Done.Add(srcID); // if we visit 1st time, add the root node.
        IComplexProperty prop = m_Repository.getObject(srcID);
        if (prop != null)
        {
          Object currentObject = prop.ComplexValue as Object;
          if (CollectPath)
          {
           PushPath("\"" + currentObject.Name + "\"");
          }
          if (objectHandler != null)
          {
            // The object handler runs before _TraverseData, so it sees an object before anything
            // reached from its data.
            objectHandler((TContextType)this, currentObject);
          }
          // The finally keeps the path stack balanced even when _TraverseData throws.
          try
          {
            prop.ComplexValueType._TraverseData((TContextType)this, prop, objectHandler, descendTest, descendFieldTest, handler, P1, P2);
          }
          finally
          {
            if (CollectPath)
            {
              PopPath();
            }
          }
        }
        else
        {
          // A missing object is logged and skipped, and the rest of the queue still runs.
          Log.ErrorFormat("(Traverse) -- Object {0} not found in Repository", srcID);
        }
      }
      return default(TReturnType);
    }

    /// <summary>
    /// Count is re-read on each pass, so IDs added to the queue while an object is processed are
    /// handled in the same run.
    /// </summary>
    public TReturnType Traverse<TReturnType, TContextType, TP1, TP2>(Type._TraverseObjectHandler<TContextType> objectHandler, 
      Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest, 
      Type._TraverseHandler<TReturnType, TContextType> handler, TP1 P1, TP2 P2)
      where TContextType : TraverseContext
    {
      while (m_Remaining.Count > 0)
      {
        ObjectID srcID = m_Remaining.Dequeue();
        ContinueTraverse(srcID, objectHandler, descendTest, descendFieldTest, handler, P1, P2);
      }

      return default(TReturnType);
    }

    /// <summary>
    /// Starts a fresh run from a single root. Exceptions from the handlers or the repository are
    /// logged with their stack trace and swallowed, and the caller gets default(TReturnType) either
    /// way.
    /// </summary>
    public TReturnType Traverse<TReturnType, TContextType, TP1, TP2>(ObjectID objID, 
      Type._TraverseObjectHandler<TContextType> objectHandler, Type._DescendTestHandler<TContextType> descendTest,
      Type._DescendTestField<TContextType> descendFieldTest,
      Type._TraverseHandler<TReturnType, TContextType> handler, TP1 P1, TP2 P2)
      where TContextType : TraverseContext
    {
      try
      {
        // The root set holds objID even when it is invalid. AddRemaining then keeps it out of the
        // queue, so nothing is visited.
        m_RootObjects = new HashSet<ObjectID>(new ObjectID[] { objID });

        m_Done.Clear(); // clear list of already processed objects
        m_Remaining.Clear();

        m_Path.Clear();

        AddRemaining(objID);

        return Traverse(objectHandler, descendTest, descendFieldTest, handler, P1, P2);
      }
      catch (Exception e)
      {
        Log.ErrorFormat("({0}) {1} {2}", GetType().Name, e.Message, e.StackTrace);
      }
      return default(TReturnType);
    }

    /// <summary>
    /// These shorter overloads pass null for each omitted handler or argument and use object for
    /// each omitted parameter type.
    /// </summary>
    public TReturnType Traverse<TReturnType, TContextType, TP1>(ObjectID objID, Type._TraverseObjectHandler<TContextType> objectHandler,
      Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest,
      Type._TraverseHandler<TReturnType, TContextType> handler, TP1 P1)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, TP1, object>(objID, objectHandler, descendTest, descendFieldTest, handler, P1, null);
    }

    public TReturnType Traverse<TReturnType, TContextType>(ObjectID objID, Type._TraverseObjectHandler<TContextType> objectHandler,
      Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest, Type._TraverseHandler<TReturnType, TContextType> handler)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, object, object>(objID, objectHandler, descendTest, descendFieldTest, handler, null, null);
    }

    public TReturnType Traverse<TReturnType, TContextType>(ObjectID objID, 
      Type._TraverseObjectHandler<TContextType> objectHandler, Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, object, object>(objID, objectHandler, descendTest, descendFieldTest, null, null, null);
    }

    public TReturnType Traverse<TReturnType, TContextType>(ObjectID objID, Type._TraverseObjectHandler<TContextType> objectHandler,
      Type._DescendTestHandler<TContextType> descendTest)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, object, object>(objID, objectHandler, descendTest, null, null, null, null);
    }

    public TReturnType Traverse<TReturnType, TContextType>(ObjectID objID, Type._TraverseObjectHandler<TContextType> objectHandler)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, object, object>(objID, objectHandler, null, null, null, null, null);
    }

    /// <summary>
    /// Starts a fresh run from several roots. Duplicate IDs collapse in the root set and are
    /// visited once. A null list makes the HashSet constructor throw, which the catch below logs.
    /// </summary>
    public TReturnType Traverse<TReturnType, TContextType, TP1, TP2>(List<ObjectID> objects,
      Type._TraverseObjectHandler<TContextType> objectHandler, Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest,
      Type._TraverseHandler<TReturnType, TContextType> handler, TP1 P1, TP2 P2)
      where TContextType : TraverseContext
    {
      try
      {
        m_RootObjects = new HashSet<ObjectID>(objects);

        m_Done.Clear(); // clear list of already processed objects
        m_Remaining.Clear(); // clear list of objects in queue

        foreach (ObjectID objID in objects)
        {
          AddRemaining(objID);
        }

        return Traverse(objectHandler, descendTest, descendFieldTest, handler, P1, P2);
      }
      catch (Exception e)
      {
        Log.ErrorFormat("({0}) {1} {2}", GetType().Name, e.Message, e.StackTrace);
      }
      return default(TReturnType);
    }

    public TReturnType Traverse<TReturnType, TContextType, TP1>(List<ObjectID> objects, Type._TraverseObjectHandler<TContextType> objectHandler,
      Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest,
      Type._TraverseHandler<TReturnType, TContextType> handler, TP1 P1)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, TP1, object>(objects, objectHandler, descendTest, descendFieldTest, handler, P1, null);
    }

    public TReturnType Traverse<TReturnType, TContextType>(List<ObjectID> objects, Type._TraverseObjectHandler<TContextType> objectHandler,
      Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest, Type._TraverseHandler<TReturnType, TContextType> handler)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, object, object>(objects, objectHandler, descendTest, descendFieldTest, handler, null, null);
    }

    public TReturnType Traverse<TReturnType, TContextType>(List<ObjectID> objects, Type._TraverseObjectHandler<TContextType> objectHandler, 
      Type._DescendTestHandler<TContextType> descendTest, Type._DescendTestField<TContextType> descendFieldTest)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, object, object>(objects, objectHandler, descendTest, descendFieldTest, null, null, null);
    }

    public TReturnType Traverse<TReturnType, TContextType>(List<ObjectID> objects, Type._TraverseObjectHandler<TContextType> objectHandler,
      Type._DescendTestHandler<TContextType> descendTest)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, object, object>(objects, objectHandler, descendTest, null, null, null, null);
    }

    public TReturnType Traverse<TReturnType, TContextType>(List<ObjectID> objects, Type._TraverseObjectHandler<TContextType> objectHandler)
      where TContextType : TraverseContext
    {
      return Traverse<TReturnType, TContextType, object, object>(objects, objectHandler, null, null, null, null, null);
    }


    #region Test Functions

    /// <summary>
    /// Descends only within the current object's group. It requires a valid group on current,
    /// requires that current is not a Dictionary, and requires that child has the same _GroupID.
    /// </summary>
    public static bool DescendGroup<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      if ((current != null) && (child != null) && (current.Group.IsValid() && (!(current is Dictionary))) && (child._GroupID == current._GroupID))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Accepts the same children as DescendGroup, plus group leaders whose Parent is current or
    /// ObjectID.Null, so a child that leads a different group is still followed.
    /// </summary>
    public static bool DescendGroups<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      if ((current != null) && (child != null) && (current.Group.IsValid() && (!(current is Dictionary))))
      {
        if (child._GroupID == current._GroupID)
        {
          return true;
        }
        else if ((child.Parent == current.ObjectID) && (child._IsGroupLeader == true)) // case, where parent item, which leads the group, is still opened in buffer for editing. (link to renamed object etc...)
        {
          Log.InfoFormat("(DescendGroup) Child \"{0}\" is in new Group, but his Parent is the current Object \"{1}\"", child.Name, current.Name);
          return true;
        }
        else if ((child.Parent == ObjectID.Null) && (child._IsGroupLeader == true)) // just to be sure
        {
          Log.InfoFormat("(DescendGroup) Child \"{0}\" is in new Group, but his Parent is the current Object \"{1}\"", child.Name, current.Name);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Accepts any non-null pair.
    /// </summary>
    public static bool DescendObject<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      if ((current != null) && (child != null))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Follows only links from one Dictionary to another.
    /// </summary>
    public static bool DescendDict<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      if ((current != null) && (child != null) && (current is Dictionary) && (child is Dictionary))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Follows any child, but only out of a Dictionary.
    /// </summary>
    public static bool DescendDictObject<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      if ((current != null) && (child != null) && (current is Dictionary))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// From a non-dictionary, accepts same-group children and group leaders whose parent is current
    /// or null, without requiring current.Group to be valid. From a Dictionary, accepts only
    /// top-level children: those with a null parent, with the dictionary as parent, or with
    /// themselves as parent. Such a child also must share the group, have no group, or lead one.
    /// For example, a leader whose Parent is the dictionary passes, while a non-leader from another
    /// group whose Parent is another object fails.
    /// </summary>
    public static bool DescendDictGroup<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      if ((current != null) && (child != null))
      {
        if (( !(current is Dictionary) ) && (child._GroupID == current._GroupID))
        {
          return true;
        }
        if (( !(current is Dictionary) ) && (child.Parent == current.ObjectID) && (child._IsGroupLeader == true)) // case, where parent item, which leads the group, is still opened in buffer for editing. (link to renamed object etc...)
        {
          return true;
        }
        if ((!(current is Dictionary)) && (child.Parent == ObjectID.Null) && (child._IsGroupLeader == true)) // just to be sure
        {
          return true;
        }
        if ((current is Dictionary) && ((child.Parent.IsNull()) || (child.Parent == current.ObjectID) || (child.Parent == child.ObjectID))) // is Toplevel of group
        {
          if (child._GroupID == current._GroupID)
          {
            return true;
          }


          if ( (child.Group.IsNull()) || (child._IsGroupLeader) )
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// From a Dictionary, every child is followed. From any other object, every child is followed
    /// except dictionaries.
    /// </summary>
    public static bool DescendDictFullGroups<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      if ((current != null) && (child != null))
      {
        if (current is Dictionary) { return true; }
        if (child is Dictionary) { return false; }
        return true;
      }
      return false;
    }

    public static bool DescendDictFullGroupsWithoutSingleton<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      // A null child is not a Singleton, so it falls through to DescendDictFullGroups, which
      // rejects it.
      if (child is Singleton)
      {
        return false;
      }
      return DescendDictFullGroups(context, current, child);
    }

    /// <summary>
    /// Fixed answers, used to stop all descent or to follow every link.
    /// </summary>
    public static bool DescendNone<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      return false;
    }

    public static bool DescendFull<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
    {
      return true;
    }

    #endregion
  }

}
