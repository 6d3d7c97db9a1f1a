/*
 * Resolves identifiers against a type while expressions are compiled. A name is looked up first
 * among a complex type's fields, then among its functions, walking the base-type chain for an
 * exact overload match. FunctionScope checks formal parameters before that search, and
 * SelectionScope passes lookups through unchanged. GroupType walks the same chain for the nearest
 * valid group class. A parent scope can be stored, but Search and GroupType do not consult it.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Core.Types;
using String = System.String;
using Tools.General;

namespace VELNENEX.Core.Expression
{
    public class ObjectScope
    {
        protected ObjectScope           m_ParentScope;
        protected ComplexType           m_BaseScope;

        public ObjectScope(ComplexType scope):this(null, scope)
        {
        }

        public ObjectScope(ObjectScope parentScope, ComplexType scope)
        {
          m_ParentScope  = parentScope;
          m_BaseScope = scope;
        }
      
      public ObjectScope ParentScope 
      { 
        get {return m_ParentScope;}
        set {m_ParentScope = value;}
      }
      public ComplexType BaseScope
      {
        get { return m_BaseScope; }
      }

      /// <summary>
      /// Returns null when scope is null or when no field has the name and no function reaches a
      /// match score of zero; only zero counts as a hit, and lower scores are better.
      /// </summary>
      public virtual IMember                          Search(Types.Type scope, String id, List<CodeBase> parameter)
      {
        IMember member =  null;

        if (member == null && scope != null)                       // Prefix search
        {
          ComplexType bType = scope as ComplexType;               // Search in Complextype inkl. Basetyp
          ComplexField field;
          if (bType != null && bType._FieldNameTable.TryGetValue(id, out field))
            member = field;
          if(member == null)
          {
            int nBestMatch;                                  
            FunctionBase f = null;
            // A score of zero means scope itself holds a matching function, so the base types are
            // skipped.
            nBestMatch = scope._SearchFunction(id, parameter, out f);
            if (nBestMatch > 0)
            {
              bType = scope as ComplexType;
              if (bType != null)
              {
                bType = bType._BaseType;
                // Example: if scope scores 2, its base 1 and the next base 0, f moves to each
                // better candidate in turn and the loop stops at 0; if no level reaches 0, null is
                // returned.
                while (bType != null && nBestMatch > 0)
                {
                  FunctionBase fBase;
                  int nBaseTypeMatch = bType._SearchFunction(id, parameter, out fBase);
                  // Strictly lower only, so on a tie the function nearer to scope is kept.
                  if (nBaseTypeMatch < nBestMatch)
                  {
                    nBestMatch = nBaseTypeMatch;
                    f = fBase;
                    if (nBestMatch == 0)
                      break;
                  }
                  bType = bType._BaseType;
                }
              }
            }

            if (nBestMatch == 0)
              member = f;
          }


        }
        return member;
      }

      /// <summary>
      /// Starts at scope itself; a null or non-complex scope, or a chain with no valid GroupClass,
      /// yields Standard.NullObjectID.
      /// </summary>
      public ObjectID GroupType(Types.Type scope)
      {
        ComplexType bType =  scope as ComplexType;
        ObjectID result;

        bool found = false;
        while(!found && bType != null)
        {
          if (bType.GroupClass.IsValid())
            found = true;
          else
            bType = bType._BaseType;
        }
       
        if(found)
          result = bType.GroupClass;
        else 
          result = Standard.NullObjectID;
        return result;
      }
    }


    public class FunctionScope : ObjectScope
    {

        private Dictionary<string, IMember> m_Parameter;
     
        public FunctionScope(ComplexType scope,  Dictionary< string, IMember> formalParameter):base(scope)
        {
            m_Parameter = formalParameter;
        }

      public override IMember                         Search(Types.Type scope, string id, List<CodeBase> actualParameter)
      {
        IMember adr;                     // Search for function elements with empty function

        // Parameters are looked up only for a plain name (actualParameter null), so a call with
        // arguments never resolves to a parameter; a found parameter hides a field or function of
        // the same name.
        if(m_Parameter != null && actualParameter == null)  
        {
          if (m_Parameter.TryGetValue(id, out adr))   
            return adr;
        }
        adr = base.Search(scope, id, actualParameter);


        return adr;
      }
      public  class                                   SelectionScope : ObjectScope
      {
        public SelectionScope   (ObjectScope parentScope, ComplexType scope):base(parentScope, scope)
        {
        }

        public override IMember Search                  (Types.Type scope, String id, List<CodeBase> actualParameter)
        {
          IMember vOutParameter2;

          vOutParameter2 = base.Search(scope, id, actualParameter);

          return vOutParameter2;
        }
      }

    }
}
