using System;
using System.Collections;
using System.Collections.Generic;

using VELNENEX.Core.Types;


namespace VELNENEX.Core
{
    /// <summary>
    /// Processes each reachable object at most once; the stacks save the Dict, Group and Parent
    /// pointers for each nesting level.
    /// </summary>
    public class ReorganisationContext
    {
        private IRepository m_Repository;

        private Dictionary<ObjectID, bool> m_Done;
        private Queue<ObjectID> m_Remaining;
        private ObjectID m_Group;

        public System.Text.StringBuilder prefix;

        private Stack<ObjectID> myDictStack;    // Controls myDict
        private Stack<ObjectID> myGroupStack;    // Controls myGroup
        private Stack<ObjectID> myParentStack;    // Controls myParent

        // Current pointers
        private ObjectID myDict;    // Pointer of the Main Dict   (ID or Null)
        private ObjectID myGroup;   // Pointer of the Root of the List of Stuff to Reorg   (ID or Null)
        private ObjectID myParent;   // Pointer of the Root of the List of Stuff to Reorg  (ID or Null)

        public ObjectID MyDict { get { return myDict; } set { myDict = value; } }
        public ObjectID MyGroup { get { return myGroup; } set { myGroup = value; } }
        public ObjectID MyParent { get { return myParent; } set { myParent = value; } }

        public ReorganisationContext(IRepository repository)
        {
            m_Repository = repository;
            
            m_Done = new Dictionary<ObjectID, bool>();
            m_Remaining = new Queue<ObjectID>();
            
            prefix = new System.Text.StringBuilder();
            
            myDictStack = new Stack<ObjectID>();
            myGroupStack = new Stack<ObjectID>();
            myParentStack = new Stack<ObjectID>();
        }


        // 1 Add an Object for Reorganizing

        public void Add(ObjectID obj)
        {
            // Invalid IDs and IDs already processed are dropped, but an ID may still be queued
            // twice before it runs.
            if (obj.IsValid() == false)
            {
                return;
            }
            // Objects can be processsed multiple times because the references are coming from everywhere
            if (m_Done.ContainsKey(obj) == true)
            {
                // Done
                return;
            }

            m_Remaining.Enqueue(obj);
        }


        // 2 Execute
        private void ProcessObjects()
        {
            while (m_Remaining.Count > 0)
            {
                ObjectID o = m_Remaining.Dequeue();
                
                // Checked again because the queue may hold an ID twice.
                if (m_Done.ContainsKey(o) == false)
                {
                    // Marked done before _Reorganize runs, so references back to this object do
                    // not process it again.
                    m_Done.Add(o, true);
                    m_Repository.get<VELNENEX.Core.Object>(o); // Fetch, Decrypt, ...
                    IComplexProperty ip = m_Repository.getLocalObject(o);
                    if (ip != null)
                    {
                        VELNENEX.Core.Object co = ip.ComplexValue as VELNENEX.Core.Object;
                        ((VELNENEX.Core.Types.Type)ip.ComplexValueType)._Reorganize(this, ip);
                    }
                    else
                    {
                        // A missing object stays marked done and is not retried in this run.
                        System.Console.WriteLine(@"Error: Reorganize -- Object {0} not found in Repository", o);
                    }
                }
                else
                {
                    // Already done
                }
            }
        }
        /// <summary>
        /// The same step as in ProcessObjects for a single ID, without draining the queue.
        /// </summary>
        public void ProcessObject(ObjectID objID)
        {
            if (m_Done.ContainsKey(objID) == false)
            {
                m_Done.Add(objID, true);
                m_Repository.get<VELNENEX.Core.Object>(objID); // Fetch, Decrypt, ...
                IComplexProperty ip = m_Repository.getLocalObject(objID);
                if (ip != null)
                {
                    VELNENEX.Core.Object co = ip.ComplexValue as VELNENEX.Core.Object;
                    ((VELNENEX.Core.Types.Type)ip.ComplexValueType)._Reorganize(this, ip);
                }
                else
                {
                    System.Console.WriteLine(@"Error: Reorganize -- Object {0} not found in Repository", objID);
                }
            }
            else
            {
                // Already done
            }
        }


        public void Reorganize(ObjectID objID)
        {
            // Every exception, including one from a null result of getObject, is only written to
            // the console; callers never see a failure.
            try
            {
                System.Console.WriteLine(@"Reorganize Object : {0}", objID);
                IComplexProperty ip = m_Repository.getObject(objID);
                VELNENEX.Core.Object o = ip.ComplexValue as VELNENEX.Core.Object;
                m_Group = o.Group;

                // The start object is processed first, then everything it queued through Add.
                this.ProcessObject(objID);
                this.ProcessObjects();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("ERROR : (Reorganize) {0}", e.Message);
            }
        }


        public void IndentAdd()
        {
            prefix.Append("  ");
        }

        /// <summary>
        /// Removes the two characters of one IndentAdd and stops at an empty prefix.
        /// </summary>
        public void IndentSub()
        {
            if (prefix.Length > 0)
            {
                prefix.Length = prefix.Length - 1;
            }
            if (prefix.Length > 0)
            {
                prefix.Length = prefix.Length - 1;
            }
        }


        public void PushStack()
        {
            // Each PushStack needs one matching PopStack; popping more often than pushing throws
            // InvalidOperationException.
            this.myDictStack.Push(this.myDict);
            this.myGroupStack.Push(this.myGroup);
            this.myParentStack.Push(this.myParent);
            //
            this.myDict = VELNENEX.Core.Standard.NullObjectID;
            this.myParent = VELNENEX.Core.Standard.NullObjectID;
        }
        public void PopStack()
        {
            this.myDict = myDictStack.Pop();
            this.myGroup = myGroupStack.Pop();
            this.myParent = myParentStack.Pop();
        }
    }
}
