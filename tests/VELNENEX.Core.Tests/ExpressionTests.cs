/*
 * Compiles expressions with Parser.ParseExpression against the Dictionary class of a fresh test
 * database, then runs the returned delegate with an object and a null second argument.
 * Result.IsConst reports whether the expression was folded to a constant. The tests cover a field
 * read joined to a string, and folding of mixed int and double arithmetic. They also cover the
 * fallback to the result type's default for an incomplete expression or an unknown member, numbers
 * with a d exponent, and Ceiling and Floor on values beyond float precision.
 */
using VELNENEX.Core;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Types;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class ExpressionTests
    {
        [Fact]
        public void Expression_reading_a_field_is_compiled_and_evaluated()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Folder");
                ComplexType dictionaryClass = repository.tryGet<ComplexType>(Standard.DictionaryClassID);

                // Name is resolved on dictionaryClass and read from the object passed to the
                // delegate, here folder, so the result is "Folder-x". The expression depends on
                // that object, so it is not constant.
                Parser.Result result = new Parser("Name + \"-x\"").ParseExpression(repository, dictionaryClass, repository.StandardStringType, folder);
                Assert.False(result.IsConst);
                Assert.Equal("Folder-x", ((ExpressionDelegate<string>)result.Delegate)(folder, null));
            }
        }

        [Fact]
        public void Mixed_numbers_are_widened_and_folded_as_constant()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                ComplexType dictionaryClass = repository.tryGet<ComplexType>(Standard.DictionaryClassID);

                // 3 * 2 is the integer 6, which is widened to double for + 0.5, giving 6.5. No
                // member is read, so the expression is folded and the delegate works with a null
                // object.
                Parser.Result result = new Parser("3 * 2 + 0.5").ParseExpression(repository, dictionaryClass, repository.StandardDoubleType);
                Assert.True(result.IsConst);
                Assert.Equal(6.5, ((ExpressionDelegate<double>)result.Delegate)(null, null));
            }
        }

        [Fact]
        public void Bad_expression_gives_the_default_value()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                ComplexType dictionaryClass = repository.tryGet<ComplexType>(Standard.DictionaryClassID);

                // The right operand is missing. The delegate still runs and returns "", the string
                // default, rather than throwing.
                Parser.Result result = new Parser("Name + ").ParseExpression(repository, dictionaryClass, repository.StandardStringType);
                Assert.False(result.IsConst);
                Assert.Equal("", ((ExpressionDelegate<string>)result.Delegate)(null, null));

                // an unknown member is reported and the default value is used as well
                result = new Parser("NoSuchField * 2").ParseExpression(repository, dictionaryClass, repository.StandardInt32Type);
                // For an Int32 result the fallback is 0.
                Assert.Equal(0, ((ExpressionDelegate<int>)result.Delegate)(null, null));
            }
        }

        [Fact]
        public void Number_with_a_d_exponent_is_read_as_double()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                ComplexType dictionaryClass = repository.tryGet<ComplexType>(Standard.DictionaryClassID);

                // 2d3 is read as 2 × 10^3 = 2000.0, a double. The second case checks that a minus
                // after the number is subtraction (2000 − 0.5 = 1999.5) and is not taken into the
                // exponent.
                Parser.Result result = new Parser("2d3 + 0.5").ParseExpression(repository, dictionaryClass, repository.StandardDoubleType);
                Assert.Equal(2000.5, ((ExpressionDelegate<double>)result.Delegate)(null, null));

                result = new Parser("2d3 - 0.5").ParseExpression(repository, dictionaryClass, repository.StandardDoubleType);
                Assert.Equal(1999.5, ((ExpressionDelegate<double>)result.Delegate)(null, null));
            }
        }

        [Fact]
        public void Double_ceiling_and_floor_keep_double_precision()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                ComplexType dictionaryClass = repository.tryGet<ComplexType>(Standard.DictionaryClassID);

                // (24).Pow2 is 2^24 = 16777216, and Ceiling of 16777216.5 is 16777217. Floor of
                // 16777217.5 is also 16777217. A float's 24-bit mantissa cannot hold 16777217, so
                // both results prove the computation stays in double.
                Parser.Result result = new Parser("((24).Pow2 + 0.5).Ceiling").ParseExpression(repository, dictionaryClass, repository.StandardDoubleType);
                Assert.Equal(16777217.0, ((ExpressionDelegate<double>)result.Delegate)(null, null));
                result = new Parser("((24).Pow2 + 1.5).Floor").ParseExpression(repository, dictionaryClass, repository.StandardDoubleType);
                Assert.Equal(16777217.0, ((ExpressionDelegate<double>)result.Delegate)(null, null));
            }
        }
    }
}
