/*
 * Emits CIL through an ILGenerator for the nodes of an expression tree, one Gen method per node
 * kind. Most methods assume their operands are already on the evaluation stack and leave one
 * result there. GenCall, GenConditional and GenSelection call Generate(this) on child nodes, so
 * generation recurses back into this instance. The emitted method treats argument 0 as the object
 * used as the ComplexValue instance for _GetObject lookups, argument 1 as the IDependenceTarget,
 * and arguments from 2 on as expression parameters. GenSelection pushes the current element into a
 * pre-declared local, and GenThis reads it while the condition is generated.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Reflection;

using VELNENEX.Core.Components;
using VELNENEX.Core.Expression.Code;
using VELNENEX.Xml;

namespace VELNENEX.Core.Expression
{
        public class MSILGenerator : ICodeGenerator
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Every instruction and local goes into this generator, so locals declared here belong to
		/// the single method being built.
		/// </summary>
		private ILGenerator Generator;


		/// <summary>
		/// One ComplexValue local per allowed nesting level of selections, declared up front by
		/// DefineSelectionDepth.
		/// </summary>
		private LocalBuilder[] m_SelectionScope;
		/// <summary>
		/// Index of the active selection slot; -1 means no selection is open and GenThis falls back
		/// to argument 0.
		/// </summary>
		private int m_SelectionDepth = -1;

		/// <summary>
		/// Declares the selection locals on the given generator straight away, so they occupy the
		/// first local slots of the method.
		/// </summary>
		public MSILGenerator(ILGenerator generator,int maxSelectionDepth)
		{
			Generator = generator;
			DefineSelectionDepth(maxSelectionDepth);
		}
		/// <summary>
		/// With depth 0 no selection locals are declared, so a generator built this way cannot
		/// generate a Selection.
		/// </summary>
		public MSILGenerator(ILGenerator generator) : this (generator,0)
		{
		}
		public void GenInt32Literal(Int32Literal code)
		{

			Generator.Emit(OpCodes.Ldc_I4, code.Value);
		}
		public void GenInt64Literal(Int64Literal code)
		{

			Generator.Emit(OpCodes.Ldc_I8,code.Value);
		}
		public void GenBoolLiteral(BoolLiteral code)
		{

			// Booleans are pushed as the int32 values 1 and 0, which the comparison and masking
			// code elsewhere relies on.
			if (code.Value)
				Generator.Emit(OpCodes.Ldc_I4_1);
			else
				Generator.Emit(OpCodes.Ldc_I4_0);
		}
		public void GenFloatLiteral(FloatLiteral code)
		{

			Generator.Emit(OpCodes.Ldc_R4, code.Value);
		}
		public void GenDoubleLiteral(DoubleLiteral code)
		{

			Generator.Emit(OpCodes.Ldc_R8, code.Value);
		}
		public void GenStringLiteral(StringLiteral code)
		{

			Generator.Emit(OpCodes.Ldstr, code.Value);
		}
		public void GenObjectLiteral(ObjectLiteral code)
		{

			// The ObjectID is created from the literal's string form when the method runs, not at
			// generation time.
			Generator.Emit(OpCodes.Ldstr, code.Value.ToString());
			ConstructorInfo ci= typeof(VELNENEX.Core.ObjectID).GetConstructor(new Type[] {typeof(string)});
			Generator.Emit(OpCodes.Newobj, ci);
			// The new ObjectID is parked in a local so argument 0 can be pushed beneath it as the
			// instance for the _GetObject call.
			LocalBuilder locRef = Generator.DeclareLocal(typeof(VELNENEX.Core.ObjectID));
			Generator.Emit(OpCodes.Stloc, locRef);
			GenLoadAnyObjectRef();
			Generator.Emit(OpCodes.Ldloc, locRef);
			MethodInfo _GetObject = ((typeof(VELNENEX.Core.ComplexValue).GetMethod("_GetObject",new Type[] {typeof(ObjectID)})));
            Generator.EmitCall(OpCodes.Call, _GetObject, null);
		}

       
        public void GenConvert(VELNENEX.Core.Expression.Code.Convert code)
        {
            // A Universal operand is unboxed to the target's underlying type; otherwise a numeric
            // conversion is chosen by target type. Any other target only writes a console message
            // and emits nothing, so the operand is left as it is.
            if (code.Op.ResultType is VELNENEX.Core.Types.Universal)
                Generator.Emit(OpCodes.Unbox_Any, code.ResultType._UnderlyingType);
            else
            if (code.ResultType is VELNENEX.Core.Types.Int32)
                Generator.Emit(OpCodes.Conv_I4);
            else
            if (code.ResultType is VELNENEX.Core.Types.Int64)
                Generator.Emit(OpCodes.Conv_I8);
            else
            if (code.ResultType is VELNENEX.Core.Types.UInt32)
                Generator.Emit(OpCodes.Conv_U4);
            else
            if (code.ResultType is VELNENEX.Core.Types.UInt64)
                Generator.Emit(OpCodes.Conv_U8);
            else
            if (code.ResultType is VELNENEX.Core.Types.Float)
                Generator.Emit(OpCodes.Conv_R4);
            else
            if (code.ResultType is VELNENEX.Core.Types.Double)
                Generator.Emit(OpCodes.Conv_R8);
            else
                Console.WriteLine("ERROR: (MSILGenerator.Convert) Converion from: {0} to {1} not implemented !", code.Op.ResultType.Name, code.ResultType.Name);

        }

        public void GenAdd(Add code)
		{

            MethodInfo method;


			// Only the first operand's type decides; if it is a string the two stack values are
			// joined with string.Concat, otherwise a numeric add is emitted.
			if (code.Op1.ResultType.IsString())
			{
				method = typeof(string).GetMethod("Concat", new Type[] { typeof(string), typeof(string) });
				Generator.EmitCall(OpCodes.Call, method, null);
			}
			else
			{
                Generator.Emit(OpCodes.Add);
			}
		}
		public void GenSub(Sub code)
		{

			Generator.Emit(OpCodes.Sub);
		}
		public void GenNeg(Neg code)
		{

			Generator.Emit(OpCodes.Neg);
		}
		public void GenMul(Mul code)
		{

			Generator.Emit(OpCodes.Mul);
		}
		public void GenDiv(Div code)
		{
			Generator.Emit(OpCodes.Div);
		}
		public void GenMod(VELNENEX.Core.Expression.Code.Mod code)
		{

			Generator.Emit(OpCodes.Rem);
		}
		public void GenNot(Not code)
		{

			// Not is a bitwise complement: a bool 1 becomes -2 and 0 becomes -1. GenReturn and
			// GenSelection mask with 1, which turns these into 0 and 1.
			Generator.Emit(OpCodes.Not);
		}
        public void GenAnd(And code)
		{

			Generator.Emit(OpCodes.And);
		}
		public void GenOr(Or code)
		{

			Generator.Emit(OpCodes.Or);
		}
		public void GenXor(Xor code)
		{

			Generator.Emit(OpCodes.Xor);
		}
		public void GenEql(Eql code)
		{

            MethodInfo method;


			// Strings are compared by value through the equality operator; every other type uses
			// ceq.
			if (code.Op1.ResultType.IsString())
			{
				method = typeof(string).GetMethod("op_Equality", new Type[] { typeof(string), typeof(string) });
				Generator.EmitCall(OpCodes.Call, method, null);
			}
			else
			{
				Generator.Emit(OpCodes.Ceq);
			}
		}
		public void GenNeq(Neq code)
		{

            MethodInfo method;


			if (code.Op1.ResultType.IsString())
			{
				method = typeof(string).GetMethod("op_Inequality", new Type[] { typeof(string), typeof(string) });
				Generator.EmitCall(OpCodes.Call, method, null);
			}
			else
			{
				// ceq followed by a compare with 0 inverts the result: 4 and 4 give 1 from ceq,
				// then 0.
				Generator.Emit(OpCodes.Ceq);
				Generator.Emit(OpCodes.Ldc_I4_0);
				Generator.Emit(OpCodes.Ceq);
			}
		}

		public void GenLss(Lss code)
		{

			Generator.Emit(OpCodes.Clt);
		}

		public void GenLeq(Leq code)
		{

			// a <= b is built as !(a > b): for 3 and 5, cgt gives 0 and the compare with 0 gives
			// 1.
			Generator.Emit(OpCodes.Cgt);
			Generator.Emit(OpCodes.Ldc_I4_0);
			Generator.Emit(OpCodes.Ceq);
		}
		public void GenGtr(Gtr code)
		{

			Generator.Emit(OpCodes.Cgt);
		}
		public void GenGeq(Geq code)
		{

			// a >= b is built as !(a < b): for 5 and 3, clt gives 0 and the compare with 0 gives
			// 1.
			Generator.Emit(OpCodes.Clt);
			Generator.Emit(OpCodes.Ldc_I4_0);
			Generator.Emit(OpCodes.Ceq);
		}
        
		public void GenField(VELNENEX.Core.Expression.Code.Field code)
		{

			// Reads a field of the scope object on the stack. A null scope yields the field type's
			// default; otherwise the field's value property is fetched and read for the target in
			// argument 1.
			Type fieldValueType=typeof(VELNENEX.Core.IValueProperty<>).MakeGenericType(new Type[] {code.F._UnderlyingFieldValueType});

			LocalBuilder locObj = Generator.DeclareLocal(code.Scope._UnderlyingType);
			LocalBuilder locValueProperty = Generator.DeclareLocal(fieldValueType);
			Label l2=Generator.DefineLabel();
			Label l3 = Generator.DefineLabel();
			Label l4 = Generator.DefineLabel();
			// The scope object is stored in a local because it is tested for null and then loaded
			// again as the call instance.
			Generator.Emit(OpCodes.Stloc,locObj);

			Generator.Emit(OpCodes.Ldloc, locObj);
			Generator.Emit(OpCodes.Brtrue,l4);
			Generator.MarkLabel(l3);
			// Null-scope branch: the default value takes the place of the field value and control
			// jumps past the lookup.
			GenDefault(code.F._FieldType);

			Generator.Emit(OpCodes.Br, l2);
			Generator.MarkLabel(l4);
			Generator.Emit(OpCodes.Nop);
			Generator.Emit(OpCodes.Ldloc, locObj);
			// The getter is looked up by reflection at generation time, so whether the typed
			// property or the Guid indexer is used is fixed when the code is emitted.
			MethodInfo _GetProperty = code.Scope._UnderlyingType.GetMethod("get__prop_" + code.F.Name);
            MethodInfo GetValue;
            if (_GetProperty != null)
            {
                Generator.EmitCall(OpCodes.Callvirt, _GetProperty, null);
                Generator.Emit(OpCodes.Stloc, locValueProperty);
            }
            else
            {

                // When no getter exists, the field's ID string is turned into a Guid at run time
                // and passed to the scope type's indexer.
                Generator.Emit(OpCodes.Ldstr, code.F._FieldID.ToString());
                ConstructorInfo ci = typeof(System.Guid).GetConstructor(new System.Type[] { typeof(System.String) });
                Generator.Emit(OpCodes.Newobj, ci);
                MethodInfo get_Item = code.Scope._UnderlyingType.GetMethod("get_Item", new Type[] { typeof(System.Guid) });
                Generator.EmitCall(OpCodes.Callvirt, get_Item, null);
                Generator.Emit(OpCodes.Stloc, locValueProperty);
            }

            Generator.Emit(OpCodes.Ldloc, locValueProperty);

            // GetValue receives argument 1 as the dependence target.
            GetValue = fieldValueType.GetMethod("GetValue", new Type[] { typeof(IDependenceTarget) });

            // Jetzt kommt das Target auf den Stack

            Generator.Emit(OpCodes.Ldarg_1); // First IDependenceTarget Parameter = *this
            Generator.EmitCall(OpCodes.Callvirt, GetValue, null);

            // Ones Referenz im Objectcontainer nach ObjectID !!



            if (code.F._FieldType._UnderlyingValueType.Equals(typeof(VELNENEX.Core.ObjectID)))
            {
                // Fields holding an ObjectID are resolved to the referenced object through
                // argument 0, using the same local trick as GenObjectLiteral.
                LocalBuilder locRef = Generator.DeclareLocal(typeof(VELNENEX.Core.ObjectID));
                Generator.Emit(OpCodes.Stloc, locRef);
                GenLoadAnyObjectRef();
                Generator.Emit(OpCodes.Ldloc, locRef);
                MethodInfo _GetObject = ((typeof(VELNENEX.Core.ComplexValue).GetMethod("_GetObject", new Type[] { typeof(ObjectID) })));
                Generator.EmitCall(OpCodes.Call, _GetObject, null);

            }

         
			// Both branches meet here with one value on the stack.
			Generator.MarkLabel(l2);

		}
		public void GenGroupMember(GroupMember code)
		{

			MethodInfo method;


            // Passes argument 1 and the member name as the last two arguments of
            // Object._GroupMember.
            Generator.Emit(OpCodes.Ldarg_1);
			Generator.Emit(OpCodes.Ldstr, code.Name);
			method = typeof(VELNENEX.Core.Object).GetMethod("_GroupMember", new Type[] { typeof(IDependenceTarget), typeof(string) });
            Generator.EmitCall(OpCodes.Call, method, null);
		}
		public void GenCast(Cast code)
		{

			Label l2=Generator.DefineLabel();
			Label l3 = Generator.DefineLabel();

			// The operand is duplicated so the type test consumes the copy and the original stays
			// for the conversion.
			Generator.Emit(OpCodes.Dup);
			Generator.Emit(OpCodes.Isinst, typeof(ObjectID));
			Generator.Emit(OpCodes.Ldnull);
			Generator.Emit(OpCodes.Ceq);
			// The test gives 0 when the value is an ObjectID, so brfalse takes the ObjectID path
			// at l2.
			Generator.Emit(OpCodes.Brfalse,l2);

            // Non-ObjectID path: a Universal operand is unboxed; otherwise isinst leaves null when
            // the value is not of the target type.
            if (code.Op.ResultType is VELNENEX.Core.Types.Universal)
                Generator.Emit(OpCodes.Unbox_Any, code.ResultType._UnderlyingType);
            else
                Generator.Emit(OpCodes.Isinst, code.ResultType._UnderlyingType);
            
            Generator.Emit(OpCodes.Br, l3);
			Generator.MarkLabel(l2);
			// ObjectID path: the ID is unboxed, resolved to its object through argument 0, and
			// then type-tested like the other path.
			Generator.Emit(OpCodes.Unbox_Any,typeof(ObjectID));

			LocalBuilder locRef = Generator.DeclareLocal(typeof(VELNENEX.Core.ObjectID));
			Generator.Emit(OpCodes.Stloc, locRef);
			GenLoadAnyObjectRef();
			Generator.Emit(OpCodes.Ldloc, locRef);
			MethodInfo _GetObject = ((typeof(VELNENEX.Core.ComplexValue).GetMethod("_GetObject",new Type[] {typeof(ObjectID)})));
            Generator.EmitCall(OpCodes.Call, _GetObject, null);
			Generator.Emit(OpCodes.Isinst, code.ResultType._UnderlyingType);
			Generator.MarkLabel(l3);
		} 

		public static float FUNC_XXX(float value, IDependenceTarget target, Int32 P1, double P2)
		{
			// P1 is multiplied as a float, so value 1.5, P1 2 and P2 0.25 give 1.5 + 2 * 0.25 =
			// 2.0.
			return value + P1 * (float)P2;
		}

		public void GenCall(Call code)
		{

			MethodInfo method;


			// A function without a MethodInfo makes generation throw an exception naming the
			// function.
			method = code.Function.MethodInfo;

            if (method != null)
            {
                // For static functions the value already on the stack is removed before the call
                // arguments are pushed.
                if (code.Function.IsStaticFunction)
                    Generator.Emit(OpCodes.Pop); // First parameter is just for the find of static functions.. irogane Parameter einfach ignorieren

                // Value and static functions are called directly: argument 1 comes first, then
                // each non-null parameter in order; null entries add no argument.
                if (code.Function.IsValueFunction || code.Function.IsStaticFunction)
                {
                    Generator.Emit(OpCodes.Ldarg_1); // First IDependenceTarget Parameter = *this
                    if (code.Params != null)
                    {
                        foreach (CodeBase c in code.Params)
                        {
                            if (c != null)
                                c.Generate(this);
                        }
                    }
                    Generator.EmitCall(OpCodes.Call, method, null);
                }
                else // Functions for complex object are object functions; Body-Value return null if target is null
                {
                    // Object functions go through a result local so the null path and the call
                    // path both reach the end label with an empty stack and then load one value.
                    LocalBuilder result = Generator.DeclareLocal(code.ResultType._UnderlyingType);
                    Label doCall = Generator.DefineLabel();
                    Label end = Generator.DefineLabel();

                    // A null receiver is popped and replaced by the result type's default, so the
                    // function is not called.
                    Generator.Emit(OpCodes.Dup);
                    Generator.Emit(OpCodes.Brtrue, doCall);
                    Generator.Emit(OpCodes.Pop);
                    GenDefault(code.ResultType);
                    Generator.Emit(OpCodes.Stloc, result);
                    Generator.Emit(OpCodes.Br, end);

                    Generator.MarkLabel(doCall);
                    Generator.Emit(OpCodes.Ldarg_1); // First IDependenceTarget Parameter = *this
                    if (code.Params != null)
                    {
                        foreach (CodeBase c in code.Params)
                        {
                            if (c != null)
                                c.Generate(this);
                        }
                    }
                    // Methods with a declaring type are called virtually; a method without one is
                    // called with a plain call.
                    if (method.DeclaringType != null)
                        Generator.EmitCall(OpCodes.Callvirt, method, null);
                    else
                        Generator.EmitCall(OpCodes.Call, method, null);


                    Generator.Emit(OpCodes.Stloc, result);
                    Generator.MarkLabel(end);
                    Generator.Emit(OpCodes.Ldloc, result);

                }

            }
            else
                throw new Exception(String.Format("ERROR: Function: \"{0}\" not implemented.", code.Function.Name));

		}

        public void GenParameter(VELNENEX.Core.Expression.Code.Parameter code)
        {
            // Arguments 0 and 1 are taken by the origin and the target, so parameter number 0 is
            // loaded from argument 2.
            Generator.Emit(OpCodes.Ldarg, (short)(code.Param._Number + 2));
        }

        public void GenConditional(VELNENEX.Core.Expression.Code.Conditional code)
        {
            Label exit = Generator.DefineLabel();
            Label thenBlock = Generator.DefineLabel();

            // The else branch is placed right after the test and the then branch after it; each
            // branch leaves one value before the exit label.
            code.Condition.Generate(this);
            Generator.Emit(OpCodes.Brtrue, thenBlock);
            code.Else.Generate(this);
            Generator.Emit(OpCodes.Br, exit);
            Generator.MarkLabel(thenBlock);
            code.Then.Generate(this);
            Generator.MarkLabel(exit);
        }

		public void GenObjectReference(VELNENEX.Core.Expression.Code.ObjectReference code)
		{
			Generator.Emit(OpCodes.Ldstr, code.Value.ToString());
			ConstructorInfo ci= typeof(VELNENEX.Core.ObjectID).GetConstructor(new Type[] {typeof(string)});
			Generator.Emit(OpCodes.Newobj, ci);
			LocalBuilder locRef = Generator.DeclareLocal(typeof(VELNENEX.Core.ObjectID));
			Generator.Emit(OpCodes.Stloc, locRef);
			GenLoadAnyObjectRef();
			Generator.Emit(OpCodes.Ldloc, locRef);
			MethodInfo _GetObject = ((typeof(VELNENEX.Core.ComplexValue).GetMethod("_GetObject",new Type[] {typeof(ObjectID)})));
            Generator.EmitCall(OpCodes.Call, _GetObject, null);
		}

        // Calling if there is no return value
        public void GenReturnValue(VELNENEX.Core.Expression.Code.ReturnValue code)
        {
            // Only complex types derived from the standard object class are converted; for any
            // other type nothing is emitted.
            VELNENEX.Core.Types.ComplexType cT = code.ResultType as VELNENEX.Core.Types.ComplexType;
            if (cT != null && (cT).IsSubclassOf(VELNENEX.Core.Standard.ObjectClassID))
            {
                Label endNode = Generator.DefineLabel();
                Label isObject = Generator.DefineLabel();

                // A non-null object is replaced by its ObjectID; a null reference is replaced by
                // ObjectID.Null.
                Generator.Emit(OpCodes.Dup);

                Generator.Emit(OpCodes.Brtrue, isObject);
                Generator.Emit(OpCodes.Pop);
                FieldInfo nullRef = typeof(ObjectID).GetField("Null");
                Generator.Emit(OpCodes.Ldsfld, nullRef);
                Generator.Emit(OpCodes.Br, endNode);
                Generator.MarkLabel(isObject);
                MethodInfo objectRef = typeof(VELNENEX.Core.Object).GetMethod("get_ObjectID");
                Generator.EmitCall(OpCodes.Callvirt, objectRef, null);
                Generator.MarkLabel(endNode);
            }
        }

        public void GenReturn(VELNENEX.Core.Expression.Code.Return code)
		{
            // Umwandeln der Objecte in ObjectReferences
            if (code.ResultType is VELNENEX.Core.Types.ObjectType)
            {
                // Object results are returned as IDs: a null object becomes ObjectID.Null, any
                // other becomes its ObjectID.
                Label endNode = Generator.DefineLabel();
                Label isObject = Generator.DefineLabel();

                Generator.Emit(OpCodes.Dup);
                Generator.Emit(OpCodes.Brtrue, isObject);
                Generator.Emit(OpCodes.Pop);
                FieldInfo nullRef = typeof(ObjectID).GetField("Null");
                Generator.Emit(OpCodes.Ldsfld, nullRef);
                Generator.Emit(OpCodes.Br, endNode);
                Generator.MarkLabel(isObject);
                MethodInfo objectRef = typeof(VELNENEX.Core.Object).GetMethod("get_ObjectID");
                Generator.EmitCall(OpCodes.Callvirt, objectRef, null);
                Generator.MarkLabel(endNode);
            }
            else if (code.ResultType._UnderlyingValueType.Equals(typeof(bool)))
            {
                // Booleans are masked to their lowest bit before returning, so -2 from a bitwise
                // Not returns 0 and -1 returns 1.
                Generator.Emit(OpCodes.Ldc_I4_1);
                Generator.Emit(OpCodes.And);
            }

			Generator.Emit(OpCodes.Ret);
		}

        public void GenDefault(VELNENEX.Core.Types.Type typ)
        {
            // Object types and other reference types default to null and strings to an empty
            // literal; value types get a zeroed instance.
            if (typ is VELNENEX.Core.Types.ObjectType)
                Generator.Emit(OpCodes.Ldnull);
            else if (typ is VELNENEX.Core.Types.String)
                Generator.Emit(OpCodes.Ldstr, "");
            else if (typ._UnderlyingValueType.IsValueType)
            {
                // Each call declares a new local, which initobj zeroes so the load gives 0 for
                // numbers and false for bool.
                LocalBuilder locVal = Generator.DeclareLocal(typ._UnderlyingValueType);
                Generator.Emit(OpCodes.Ldloca_S, locVal);
                Generator.Emit(OpCodes.Initobj, typ._UnderlyingValueType);
                Generator.Emit(OpCodes.Ldloc, locVal);
            }
            else
                Generator.Emit(OpCodes.Ldnull);
        }

        public void GenDefault(VELNENEX.Core.Expression.Code.Default code)
        {

            GenDefault(code.ResultType);

        }
        /// <summary>
        /// Reinitializes a SelectionScope Variavle.
        /// </summary>
        /// <param name="depth">Allowed scope depth.</param>
        public void DefineSelectionDepth(int depth)
        {
            // The depth is reset even when no locals are declared, so GenThis uses argument 0
            // again after this call.
            m_SelectionDepth = -1;
            if (depth > 0)
            {
                // Calling this again declares a new set of locals; the earlier ones stay declared
                // in the method.
                m_SelectionScope = new LocalBuilder[depth];
                for (int i = 0; i < depth; i++)
                    m_SelectionScope[i] = Generator.DeclareLocal(typeof(VELNENEX.Core.ComplexValue));
            }


        }

        public virtual void GenThis(VELNENEX.Core.Expression.Code.This code)
		{
			Generator.Emit(OpCodes.Nop);
			// Inside a selection condition "this" is the element currently being tested, held in
			// the active scope slot.
			if (m_SelectionDepth < 0) 
				Generator.Emit(OpCodes.Ldarg_0);
			else
				Generator.Emit(OpCodes.Ldloc, m_SelectionScope[m_SelectionDepth]);

		}


		public void GenOrigin(Origin code)
		{

			Generator.Emit(OpCodes.Ldarg_0);
		}
		public void GenTarget(Target code)
		{

			Generator.Emit(OpCodes.Ldarg_1);
		}

		private void GenPushSelectionScope()
		{
			// The depth grows before the store, so the first selection uses slot 0; nesting deeper
			// than the defined depth goes past the end of the array during generation.
			m_SelectionDepth++;
			Generator.Emit(OpCodes.Stloc, m_SelectionScope[m_SelectionDepth]);
		}
		private void GenPopSelectionScope()
		{
			// Only the index is lowered; the local keeps its value, which no code reads until it
			// is overwritten.
			m_SelectionDepth--;
		}


		public void GenLoadAnyObjectRef()
		{
			Generator.Emit(OpCodes.Ldarg_0);

		}

		public void GenSelection(VELNENEX.Core.Expression.Code.Selection code)
		{
			// Builds a new container holding a copy of each reference in the source container
			// whose object exists and whose condition holds.
			LocalBuilder locClass = Generator.DeclareLocal(code.ResultType._UnderlyingValueType);
			LocalBuilder locContainer = Generator.DeclareLocal(code.ResultType._UnderlyingValueType);
			LocalBuilder locPropValue = Generator.DeclareLocal(typeof(VELNENEX.Core.IValueProperty<ObjectID>));
			LocalBuilder locPropCopy = Generator.DeclareLocal(typeof(VELNENEX.Core.IValueProperty<ObjectID>));
			LocalBuilder locRef = Generator.DeclareLocal(typeof(VELNENEX.Core.ObjectID));
			LocalBuilder locObj = Generator.DeclareLocal(typeof(VELNENEX.Core.Object));
			LocalBuilder locType = Generator.DeclareLocal(typeof(VELNENEX.Core.Types.Type));

			LocalBuilder locCount = Generator.DeclareLocal(typeof(int));
			LocalBuilder locCloneCount = Generator.DeclareLocal(typeof(int));

			Label lblNextLoop = Generator.DefineLabel();
			Label lblBeginLoop = Generator.DefineLabel();
			Label lblEnd = Generator.DefineLabel();

            MethodInfo except;

			Generator.Emit(OpCodes.Stloc, locClass);


			// The result container is created before the null test, so a null source yields an
			// empty container.
			ConstructorInfo ciContainer = code.ResultType._UnderlyingValueType.GetConstructor(new Type[] { });
			Generator.Emit(OpCodes.Newobj, ciContainer);
			Generator.Emit(OpCodes.Stloc, locContainer);
			Generator.Emit(OpCodes.Ldloc, locClass);
			Generator.Emit(OpCodes.Ldnull);
			Generator.Emit(OpCodes.Ceq);
			Generator.Emit(OpCodes.Brtrue, lblEnd);

			// locCount indexes the source; locCloneCount counts copies made and is passed to each
			// new property.
			Generator.Emit(OpCodes.Ldc_I4_0);
			Generator.Emit(OpCodes.Stloc, locCount);
			Generator.Emit(OpCodes.Ldc_I4_0);
			Generator.Emit(OpCodes.Stloc, locCloneCount);

			Generator.Emit(OpCodes.Br, lblNextLoop);
			Generator.MarkLabel(lblBeginLoop);
			Generator.Emit(OpCodes.Ldloc, locClass);
			// The index is duplicated before the increment, so get_Item receives the old value
			// while locCount advances: index 0 reads item 0 and leaves 1.
			Generator.Emit(OpCodes.Ldloc, locCount);
			Generator.Emit(OpCodes.Dup);
			Generator.Emit(OpCodes.Ldc_I4_1);
			Generator.Emit(OpCodes.Add_Ovf);
			Generator.Emit(OpCodes.Stloc, locCount);

			except = (((typeof(VELNENEX.Core.ContainerValue<VELNENEX.Core.IValueProperty<ObjectID>>).GetMethod("get_Item", new Type[] { typeof(int) }))));
            Generator.EmitCall(OpCodes.Callvirt, except, null);
			Generator.Emit(OpCodes.Stloc, locPropValue);
			Generator.Emit(OpCodes.Ldloc, locPropValue);
			
			except = (((typeof(VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>).GetMethod("get_Value"))));
            Generator.EmitCall(OpCodes.Callvirt, except, null);
			Generator.Emit(OpCodes.Stloc, locRef);
			// The reference is resolved through argument 0; an ID with no object skips to the next
			// element.
			GenLoadAnyObjectRef();
			Generator.Emit(OpCodes.Ldloc, locRef);

			except = (((typeof(VELNENEX.Core.ComplexValue).GetMethod("_GetObject",new Type[] {typeof(ObjectID)}))));
            Generator.EmitCall(OpCodes.Callvirt, except, null);
			Generator.Emit(OpCodes.Stloc, locObj);
			Generator.Emit(OpCodes.Ldloc, locObj);
			Generator.Emit(OpCodes.Ldnull);
			Generator.Emit(OpCodes.Ceq);
			Generator.Emit(OpCodes.Brtrue, lblNextLoop);

			Generator.Emit(OpCodes.Ldloc, locObj);
			// The object is stored in the next scope slot so that This nodes inside the condition
			// load it.
			GenPushSelectionScope();
			code.Condition.Generate(this);
			GenPopSelectionScope();
			// The condition is masked to its lowest bit and a 0 skips the element.
			Generator.Emit(OpCodes.Ldc_I4_1);
			Generator.Emit(OpCodes.And);
			Generator.Emit(OpCodes.Ldc_I4_0);
			Generator.Emit(OpCodes.Ceq);
			Generator.Emit(OpCodes.Brtrue, lblNextLoop);

			Generator.Emit(OpCodes.Ldloc,locPropValue);

			except = (((typeof(VELNENEX.Core.IPropertyBase).GetMethod("get_PropertyType"))));
            Generator.EmitCall(OpCodes.Callvirt, except, null);
			Generator.Emit(OpCodes.Stloc, locType);

			// The source property's type object is both the instance on which
			// _DelegateCreateProperty is called and its type argument; the other arguments are the
			// target, null, typeof(int) and the boxed copy counter.
			Generator.Emit(OpCodes.Ldloc,locType);
			Generator.Emit(OpCodes.Ldarg_1); // First IDependenceTarget Parameter = *this

			Generator.Emit(OpCodes.Ldloc, locType);
			Generator.Emit(OpCodes.Ldnull);
			Generator.Emit(OpCodes.Ldtoken,typeof(int));

			except = (((typeof(System.Type).GetMethod("GetTypeFromHandle",new Type[] {typeof(System.RuntimeTypeHandle)}))));
            Generator.EmitCall(OpCodes.Call, except, null);

			// The counter is also post-incremented, so the first copy gets 0, the second 1.
			Generator.Emit(OpCodes.Ldloc, locCloneCount);
			Generator.Emit(OpCodes.Dup);
			Generator.Emit(OpCodes.Ldc_I4_1);
			Generator.Emit(OpCodes.Add_Ovf);
			Generator.Emit(OpCodes.Stloc, locCloneCount);
			Generator.Emit(OpCodes.Box,typeof(int));

			except = (((typeof(VELNENEX.Core.IPropertyFactory).GetMethod("_DelegateCreateProperty",new Type[] {typeof(IDependenceTarget),typeof(VELNENEX.Core.Types.Type),typeof(IPropertyBase),typeof(System.Type),typeof(System.Object)}))));
            Generator.EmitCall(OpCodes.Callvirt, except, null);
			Generator.Emit(OpCodes.Castclass,typeof(VELNENEX.Core.IValueProperty<ObjectID>));
			Generator.Emit(OpCodes.Stloc, locPropCopy);
			Generator.Emit(OpCodes.Ldloc, locPropCopy);
			Generator.Emit(OpCodes.Ldloc, locRef);

			except = (((typeof(VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID>).GetMethod("set__Value",new Type[] {typeof(ObjectID)}))));
            Generator.EmitCall(OpCodes.Callvirt, except, null);
			// The copy is given the element's ObjectID and appended to the result container.
			Generator.Emit(OpCodes.Ldloc, locContainer);
			Generator.Emit(OpCodes.Ldloc, locPropCopy);

			except = (((typeof(VELNENEX.Core.ContainerValue<VELNENEX.Core.IValueProperty<ObjectID>>).GetMethod("Add",new Type[] {typeof(IValueProperty<ObjectID>)}))));
            Generator.EmitCall(OpCodes.Callvirt, except, null);

			except = (((typeof(System.Console).GetMethod("WriteLine", new Type[] { typeof(string), typeof(object) }))));
            Generator.Emit(OpCodes.Ldstr, "SELECT {0} added to container.");
			Generator.Emit(OpCodes.Ldloc, locRef);
			Generator.Emit(OpCodes.Box,typeof(ObjectID));
            Generator.EmitCall(OpCodes.Call, except, null);
			Generator.MarkLabel(lblNextLoop);

			except = (((typeof(VELNENEX.Core.ContainerValue<VELNENEX.Core.ObjectID>).GetMethod("get_Count"))));
            // The loop runs while locCount is below the source count. For 3 entries whose second
            // object is missing and whose other two pass, indexes 0 to 2 are read and 2 copies are
            // added.
            Generator.Emit(OpCodes.Ldloc,locCount);
			Generator.Emit(OpCodes.Ldloc, locClass);
			Generator.EmitCall(OpCodes.Callvirt, except, null);
			Generator.Emit(OpCodes.Clt);
			Generator.Emit(OpCodes.Brtrue, lblBeginLoop);
			// Both the null source and the finished loop leave the result container as the
			// expression's value.
			Generator.MarkLabel(lblEnd);
			Generator.Emit(OpCodes.Ldloc, locContainer);
		}
	
	}
}
