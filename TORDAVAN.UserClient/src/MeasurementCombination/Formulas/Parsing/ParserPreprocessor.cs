using System.Collections.Generic;
using System.Linq;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Parsing
{
	public class ParserPreprocessor
	{
		public ParserPreprocessor(string formula, List<Token> tokenList)
		{
			this.Formula = formula;
			this.TokenList = tokenList;
		}

		/// <summary>
		/// Adds multiplication signs if the user did not enter them. By example, 2(3) is transformed to 2*(3).
		/// </summary>
		public void AddImplicitMultiplicationSigns()
		{
			var newTokens = new List<Token>();

			for (int i = 0; i < TokenList.Count; i++)
			{
				var currentToken = TokenList[i];
				newTokens.Add(currentToken);

				bool outOfRange = i == TokenList.Count - 1;
				if (outOfRange)
					break;

				var nextToken = TokenList[i + 1];

				// between two paranthesis ->  put a * in between
				bool isClosedAndOpenParantheses = currentToken is ClosedParanthesis && nextToken is OpenParanthesis;
				// between two variables -> put a * in between
				bool isTwoVariables = currentToken is VariableIdentifier && nextToken is VariableIdentifier;
				// we have two consecutive numerical token -> throw
				bool isTwoNumbers = currentToken is NumberLiteral && nextToken is NumberLiteral;
				// between number and variable -> put a * in between
				bool isNumberAndVariable = currentToken is NumberLiteral && nextToken is VariableIdentifier;
				// between variable and number in -> put a * in between
				bool isVariableAndNumber = currentToken is VariableIdentifier && nextToken is NumberLiteral;
				// number and paranthesis -> put a * in between
				bool isNumberAndParanthesis = currentToken is NumberLiteral && nextToken is OpenParanthesis;
				// variable and paranthesis -> put a * in between
				bool isVariableAndParanthesis = currentToken is VariableIdentifier && nextToken is OpenParanthesis;
				// closed paranthesis and number -> put a * in between
				bool isClosedParanthesisAndNumber = currentToken is ClosedParanthesis && nextToken is NumberLiteral;
				// closed paranthesis and variable -> put a * in between
				bool isClosedParanthesisAndVariable = currentToken is ClosedParanthesis && nextToken is VariableIdentifier;

				if (isTwoNumbers)
				{
					throw new ConsecutiveNumbersException(Formula, nextToken.SourcePosition);
				}
				else if ( isClosedAndOpenParantheses | isTwoVariables
						| isNumberAndVariable | isVariableAndNumber
						| isNumberAndParanthesis | isVariableAndParanthesis
						| isClosedParanthesisAndNumber | isClosedParanthesisAndVariable)
				{
					// The inserted token has an empty source string. It takes the next token's
					// position, so errors point at the right-hand operand.
					var plus = new OperatorSymbol("", nextToken.SourcePosition, OperatorSymbolType.Times);
					newTokens.Add(plus);
				}
			}

			this.TokenList = newTokens;
		}

    /// <summary>
    /// Strips off superfluous paranthesis at the start and the end of the formula if applicable.
    /// </summary>
    public void TrimUnnecessaryParantheses()
		{
			if (TokenList.Count == 0)
			{
				return;
			}

			bool hasMatchingEnclosingParanthesis = TokenList.First() is OpenParanthesis && TokenList.Last() is ClosedParanthesis;
			if (!hasMatchingEnclosingParanthesis)
			{
				return;
			}

			// We have an open at the start and a closed at the end, but this only guarantees that we can remove
			// a pair of paranthesis if there are no further closing paranthesis earlier in the formula
			// By example, (A+B)/(C+D)
			int level = 0;
			for (int i = 0; i < TokenList.Count; i++)
			{
				var token = TokenList[i];
				bool isLastToken = i == TokenList.Count - 1;

				if (token is OpenParanthesis)
				{
					level++;
				}
				else if (token is ClosedParanthesis)
				{
					level--;
				}

				// If the level drops to 0 before the end, the first parenthesis closes early, as
				// in (A+B)/(C+D), and the outer pair cannot be removed.
				if (level == 0 & !isLastToken)
				{
					// We have a potentially superfluous paranthesis pair
					// But we still need to make sure that the formula does not have the format (A+B)/(C+D)
					// We can therefore only trim if we are at the last paranthesis or closing paranthesis
					return;
				}
			}

			// Mutates the shared list in place. The caller reads TokenList again afterwards.
			TokenList.RemoveAt(0);
			TokenList.RemoveAt(TokenList.Count - 1);

			TrimUnnecessaryParantheses();
		}

		public void CheckParanthesesBalance()
		{
			int level = 0;
			foreach (var token in TokenList)
			{
				if (token is OpenParanthesis)
				{
					level++;
				}
				else if (token is ClosedParanthesis)
				{
					level--;

					// A closing parenthesis that has no opening one before it is reported at its
					// own position.
					if (level < 0)
					{
						throw new UnexpectedClosedParanthesisException(Formula, token.SourcePosition, token.SourceString);
					}
				}
			}

			bool wrongNumberOfOpenParanthesis = level > 0;
			if (wrongNumberOfOpenParanthesis)
			{
				// Unclosed parentheses are reported at the end of the formula, where the closing
				// one is missing.
				throw new MissingClosedParanthesisException(Formula, Formula.Length);
			}
		}

		public void CheckForEmptyParantheses()
		{
			// Formula cannot be empty or contain less than 2 tokens (since empty parantheses need 2 tokens)
			if (TokenList.Count < 2)
			{
				return;
			}

			// As we access i +1, we go up to length - 1
			for (int i = 0; i < TokenList.Count - 1; i++)
			{
				var firstToken = TokenList[i];
				var secondToken = TokenList[i + 1];

				if (firstToken is OpenParanthesis && secondToken is ClosedParanthesis)
				{
					throw new EmptyParanthesesException(Formula, (secondToken).SourcePosition);
				}
			}
		}

		public List<Token> TokenList { get; set; }

		public string Formula { get; set; }
	}
}
