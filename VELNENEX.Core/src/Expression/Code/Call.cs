/*
 * Models a call of a function on a subject expression with its argument expressions. The node's
 * result type is taken from the function. Generation runs the base member part before GenCall.
 */
using System.Collections.Generic;
using VELNENEX.Core.Types;
using Tools.General;
using log4net;

namespace VELNENEX.Core.Expression.Code
{
  public class Call : Member
  {

    public FunctionBase           Function;
    public List<CodeBase>         Params;

    /// <summary>
    /// A null function is tolerated here: the null-conditional gives a null result type instead of
    /// throwing.
    /// </summary>
    public Call(CodeBase subject, FunctionBase function, List<CodeBase> parameter) : base(subject, function?._ResultType)
    {
        Function = function;
        Params = parameter;
    }

    public static CodeBase                Create         (CodeBase subject, FunctionBase function,  List<CodeBase> parameter)
    {
      return new Call(subject, function, parameter);
    }
    public override void                  Generate       (ICodeGenerator generator)
    {
      base.Generate(generator);
      generator.GenCall(this);
    }
  }
}
