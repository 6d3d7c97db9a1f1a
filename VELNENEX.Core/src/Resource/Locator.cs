/*
 * Locator is a composite lookup key for resources, built from a resource class ID, a dotted
 * tool-name path, an optional style property, a class ID and two ObjectID key arrays. Equals
 * compares every part by value, element by element. GetHashCode XORs the same parts and caches the
 * result. Every public setter calls Dirty, so the cached hash is rebuilt on the next GetHashCode
 * call after a change.
 */
using System;

namespace VELNENEX.Core.Resource
{
    public class Locator:BasicLocator
    {
        private string[] m_ToolName;
        private ObjectID m_ResourceClassID;
        private IValueProperty<ObjectID> m_StyleProp;
        private ObjectID[] m_Keys1;
        private ObjectID m_ClassID;
        private ObjectID[] m_Keys2;
        /// <summary>
        /// Cached result of ComputeHashCode; it is only valid while m_Dirty is false.
        /// </summary>
        private int m_HashCode;
        /// <summary>
        /// Starts true so the first GetHashCode call computes the hash instead of returning 0.
        /// </summary>
        private bool m_Dirty = true;
        /// <summary>
        /// The key arrays are copied into new arrays, so later edits to the caller's keys1 or keys2
        /// do not change this locator. toolName and styleProp are kept by reference.
        /// </summary>
        public Locator(ObjectID resourceClassID, string[] toolName, IValueProperty<ObjectID> styleProp, ObjectID[] keys1, ObjectID classID, ObjectID[] keys2)
        {
            ToolName = toolName;
            ResourceClassID = resourceClassID;
            StyleProp = styleProp;
            if(keys1 != null)
            {
                // The property setter stores the new empty array in m_Keys1 first, which is why
                // Array.Copy can then fill m_Keys1 directly.
                Keys1 = new ObjectID[keys1.Length];
                Array.Copy(keys1, m_Keys1, keys1.Length);
            }
            else
                Keys1 = null;
            ClassID = classID;
            if(keys2 != null)
            {
                Keys2 = new ObjectID[keys2.Length];
                Array.Copy(keys2, m_Keys2, keys2.Length);
            }
            else
                Keys2 = null;
        }
        /// <summary>
        /// Parts this overload does not take are filled in as ObjectID.Null or null, and the hash
        /// and ToString skip those parts.
        /// </summary>
        public Locator(string[] toolName, IValueProperty<ObjectID> styleProp, ObjectID classID, ObjectID[] keys):this(ObjectID.Null, toolName, styleProp, null, classID, keys)
        {
        }
        public Locator(params string[] toolName):this(ObjectID.Null, toolName, null, null, ObjectID.Null, null)
        {
        }
        /// <summary>
        /// The keys go into Keys2, the array after ClassID, and Keys1 stays null.
        /// </summary>
        public Locator(string[] toolName, params ObjectID[] keys):this(ObjectID.Null, toolName, null, null, ObjectID.Null, keys)
        {
        }
        public Locator(ObjectID resourceClassID, params string[] toolName):this(resourceClassID, toolName, null, null, ObjectID.Null, null)
        {
        }
        public string[] ToolName
        {
            get
            {
                return m_ToolName;
            }
            set
            {
                m_ToolName = value;
                Dirty();
            }
        }
        public ObjectID ResourceClassID
        {
            get
            {
                return m_ResourceClassID;
            }
            // Unlike the other setters this one does not call Dirty. It is only used in the
            // constructor, where m_Dirty is still true.
            private set
            {
                m_ResourceClassID = value;
            }
        }
        public IValueProperty<ObjectID> StyleProp
        {
            get
            {
                return m_StyleProp;
            }
            set
            {
                m_StyleProp = value;
                Dirty();
            }
        }
        public ObjectID[] Keys1
        {
            get
            {
                return m_Keys1;
            }
            set
            {
                m_Keys1 = value;
                Dirty();
            }
        }
        public ObjectID ClassID
        {
            get
            {
                return m_ClassID;
            }
            set
            {
                m_ClassID = value;
                Dirty();
            }
        }
        public ObjectID[] Keys2
        {
            get
            {
                return m_Keys2;
            }
            set
            {
                m_Keys2 = value;
                Dirty();
            }
        }
        /// <summary>
        /// This only raises the flag, and the hash is recomputed lazily. Because it is virtual and
        /// called by each public setter, an override sees every change made through those setters.
        /// </summary>
        public virtual void Dirty()
        {
            m_Dirty = true;
        }
        /// <summary>
        /// The hash XORs the parts together, so order does not count and repeated values cancel.
        /// Tool names {"a","b"} and {"b","a"} hash alike, and keys {k,k} add 0 just like a null
        /// array. Equals still tells these apart, so this only causes collisions.
        /// </summary>
        protected virtual int ComputeHashCode()
        {
            int result = 0;
            result = result ^ ResourceClassID.GetHashCode();
            if (m_ToolName != null)
            {
                foreach (string s in m_ToolName)
                {
                    // A null element in the tool name array makes this call throw.
                    result = result ^ s.GetHashCode();
                }
            }
            if (StyleProp != null)
                result = result ^ (int)StyleProp._ID;
            if(m_Keys1 != null)
            {
                foreach(ObjectID key in m_Keys1)
                {
                    result = result ^ key.GetHashCode();
                }
            }
            // An invalid ClassID adds nothing to the hash, though Equals still compares ClassID
            // with ==.
            if(ClassID.IsValid())
                result = result ^ ClassID.GetHashCode();
            if(m_Keys2 != null)
            {
                foreach(ObjectID key in m_Keys2)
                {
                    result = result ^ key.GetHashCode();
                }
            }
            return result;
        }
        public override int GetHashCode()
        {
            // The hash is computed once and reused until a setter or a Dirty call marks it stale.
            if(m_Dirty)
            {
                m_HashCode = ComputeHashCode();
                m_Dirty = false;
            }
            return m_HashCode;
        }
        /// <summary>
        /// Parts are compared in this order: resource class, tool names, style, Keys1, ClassID,
        /// Keys2. Each step runs only while result is still true, so the first mismatch decides. A
        /// null array equals only a null array, so null and an empty array differ.
        /// </summary>
        public bool Equals(Locator obj)
        {
            bool result = true;
            if(obj != null)
            {
                result = ResourceClassID == obj.ResourceClassID;
                if(result)
                {
                    if(m_ToolName != null)
                    {
                        if(obj.ToolName != null && m_ToolName.Length == obj.ToolName.Length)
                        {
                            int i = 0;
                            // i advances only on a match, and clearing result ends the loop at the
                            // first differing name.
                            while(result && i < m_ToolName.Length)
                            {
                                if(m_ToolName[i] != obj.ToolName[i])
                                    result = false;
                                else
                                    ++i;
                            }
                        }
                        else
                            result = false;
                    }
                    else
                        result = obj.ToolName == null;
                }
                if(result)
                {
                    // Two styles count as equal when their _ID values match, even if they are
                    // different instances.
                    if(m_StyleProp != null)
                    {
                        if(obj.StyleProp != null)
                            result = m_StyleProp._ID == obj.StyleProp._ID;
                        else
                            result = false;
                    }
                    else
                        result = obj.StyleProp == null;
                }
                if(result)
                {
                    if(m_Keys1 != null)
                    {
                        if(obj.Keys1 != null && m_Keys1.Length == obj.Keys1.Length)
                        {
                            int i = 0;
                            while(result && i < m_Keys1.Length)
                            {
                                // ObjectID elements are compared with its == operator, and arrays
                                // of different lengths were already rejected above.
                                if(m_Keys1[i] != obj.Keys1[i])
                                    result = false;
                                else 
                                    ++i;
                            }
                        }
                        else
                            result = false;
                    }
                    else
                        result = obj.Keys1 == null;
                }
                if(result)
                    result = m_ClassID == obj.ClassID;
                if(result)
                {
                    if(m_Keys2 != null)
                    {
                        if(obj.Keys2 != null && m_Keys2.Length == obj.Keys2.Length)
                        {
                            int i = 0;
                            while(result && i < m_Keys2.Length)
                            {
                                if(m_Keys2[i] != obj.Keys2[i])
                                    result = false;
                                else
                                    ++i;
                            }                                
                        }
                        else
                            result = false;
                    }
                    else
                        result = obj.Keys2 == null;
                }
            }
            else
                result = false;
            // A null argument falls through to the else branch and gives false.
            return result;
        }
        public override bool Equals(object obj)
        {
            // The as cast gives null for any non-Locator argument, so the typed Equals returns
            // false.
            return Equals(obj as Locator);
        }
        /// <summary>
        /// The text joins tool names with dots, then adds the style value, each key in brackets and
        /// the class ID. For example {"Tools","Brush"} with Keys2 {k} gives "Tools.Brush [k]".
        /// ResourceClassID is not included.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            bool first = true;
            if (ToolName != null)
            {
                foreach (string s in ToolName)
                {
                    // first keeps the dot off the front, so the text starts with the first name
                    // itself.
                    result += first ? s : "." + s;
                    first = false;
                }
            }
            if(StyleProp != null)
                result = result + " Style: " + StyleProp.Value.ToString();
            if (Keys1 != null)
            {
                foreach (ObjectID key in Keys1)
                    result = result + " [" + key.ToString() + "]";
            }
            // The trailing space after the class ID comes before any Keys2 entries, which bring
            // their own leading space.
            if (ClassID.IsValid())
                result = result + " Cls: " + ClassID.ToString() + " ";
            if (Keys2 != null)
            {
                foreach(ObjectID key in Keys2)
                    result = result + " [" + key.ToString() + "]";
            }
            return result;
        }
        /// <summary>
        /// Handler signature that passes the Locator that changed. No event of this type is
        /// declared in this class.
        /// </summary>
        public delegate void ChangedEventHandler(Locator sender);
    }
}
