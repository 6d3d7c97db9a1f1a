/*
 * Turns a formula string into an expression tree of Node objects. The static Parse lexes the text,
 * preprocesses the token list, and then recursively splits it at the root operator, parsing each
 * side with a fresh Parser that shares one node-to-token dictionary. Parts without any operator
 * become number or variable leaves. Once the tree is built, its kind must be Measurement, and the
 * shared dictionary lets a kind error be reported at the source position of the token that made
 * the offending node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.ExpressionTree;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Formulas.Tokens;
using Tools.General;

namespace TORDAVAN.UserClient.MeasurementCombination.Formulas.Parsing
{
    /// <summary>
    /// Takes a formula as a string and analyzies it in four steps:
    /// 1. Scan the individual characters and group them to tokens
    /// 2. Preprocessing in the parser
    /// 3. Parse the token list
    /// 4. Check operand kinds in the tree
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Private, so instances exist only inside this class, where Parse or ParsePart set
        /// _formula and _tokens before any other member reads them.
        /// </summary>
        Parser()
        {
        }

        public static Node Parse(string formula)
        {
            var parser = new Parser();
            // The text is kept because every exception raised later reports a position within this
            // formula.
            parser._formula = formula;

            var lexicalAnalyzer = new LexicalAnalyzer();
            var tokenList = lexicalAnalyzer.Analyze(formula);

            return parser.Parse(tokenList);
        }

        /// <summary>
        /// Entry point for the whole formula. Full preprocessing runs once here, and the kind check
        /// runs only on the finished tree, never on sub-parts.
        /// </summary>
        Node Parse(IEnumerable<Token> tokens)
        {
            _tokens = tokens.ToList();
            Preprocess();

            if (_tokens.Count == 0)
                throw new EmptyFormulaException(_formula);

            var expressionTree = Parse();
            CheckNodeKinds(expressionTree);

            return expressionTree;
        }

        /// <summary>
        /// Parses one side of an operator. It only trims enclosing parentheses, because the balance
        /// checks and implicit multiplication were already applied to the whole list. Sharing
        /// tokensByNode records every node from every level in one map.
        /// </summary>
        Node ParsePart(string originalFormula, IEnumerable<Token> tokens, Dictionary<Node, Token> tokensByNode)
        {
            _formula = originalFormula;
            _tokens = tokens.ToList();
            _tokensByNode = tokensByNode;
            PreprocessPart();

            return Parse();
        }

        /// <summary>
        /// Recursion ends at parts with no operator. Every other part is cut at its root operator
        /// into smaller parts.
        /// </summary>
        Node Parse()
        {
            if (IsLeaf())
                return CreateLeaf();
            else
                return CreateSubtree(FindTokenOfRootNode());
        }

        /// <summary>
        /// Balance is checked first so the later steps can rely on matching parentheses. Implicit
        /// multiplication signs are inserted before any splitting, so "2(A+B)" already holds a * at
        /// the top level.
        /// </summary>
        void Preprocess()
        {
            var preprocessor = new ParserPreprocessor(_formula, _tokens);

            preprocessor.CheckParanthesesBalance();
            preprocessor.CheckForEmptyParantheses();
            preprocessor.AddImplicitMultiplicationSigns();

            _tokens = preprocessor.TokenList;
            PreprocessPart();
        }

        void PreprocessPart()
        {
            var preprocessor = new ParserPreprocessor(_formula, _tokens);

            preprocessor.TrimUnnecessaryParantheses();

            _tokens = preprocessor.TokenList;
        }

        void CheckNodeKinds(Node expressionTree)
        {
            NodeKind kind;

            try
            {
                // With true, GetKind throws a NodeKindException naming the node whose children's
                // kinds conflict.
                kind = expressionTree.GetKind(true);
            }
            catch (NodeKindException e)
            {
                Node problematicNode = e.Node;
                // The map gives that node's token, and so a position in the original text for the
                // error.
                Token problematicToken = _tokensByNode[problematicNode];

                int sourcePosition = problematicToken.SourcePosition;

                throw new OperandKindException(_formula, sourcePosition, e);
            }

            // A tree made only of numbers, such as "2+3", has kind Scalar and is rejected here.
            if (kind != NodeKind.Measurement)
                throw new ResultIsNoMeasurementException(_formula, kind);
        }

        bool IsLeaf()
        {
            bool containsOperatorToken = _tokens.Any(token => token is OperatorSymbol);
            return containsOperatorToken == false;
        }

        Node CreateLeaf()
        {
            if (_tokens.Count == 0)
                throw new InvalidOperationException();

            // Without an operator, a part with more than one token cannot form a leaf. The error
            // points at the second token.
            if (_tokens.Count > 1)
            {
                int nextPosition = _tokens[1].SourcePosition;
                throw new SyntaxErrorException(_formula, nextPosition, $"Unexpected second token at position {nextPosition}");
            }

            Token token = _tokens[0];
            Node resultNode = null;

            if (token is NumberLiteral)
            {
                NumberLiteral literal = (NumberLiteral)token;
                resultNode = new NumberNode(literal.Value);
            }

            if (token is VariableIdentifier)
            {
                resultNode = CreateVariableNode((VariableIdentifier)token);
            }

            // Only NumberLiteral and VariableIdentifier tokens produce a node. Any other token
            // type ends in the syntax error below.
            _tokensByNode.Add(resultNode, token);

            if (resultNode != null)
                return resultNode;

            string errorMessage = $"Unexpected type of token at position {token.SourcePosition}: {token.GetType().ToString()}";
            throw new SyntaxErrorException(_formula, token.SourcePosition, errorMessage);
        }

        VariableNode CreateVariableNode(VariableIdentifier identifier)
        {
            string identifierValue = identifier.Value;
            int variableIndex = GetVariableIndexFromIdentifier(identifier);

            var resultNode = new VariableNode(variableIndex);
            return resultNode;
        }

        /// <summary>
        /// Maps a single letter to a zero-based index, case-insensitively. For example, "b" becomes
        /// "B", and 66 - 65 gives index 1. Anything outside 0 to 25 is rejected.
        /// </summary>
        int GetVariableIndexFromIdentifier(VariableIdentifier identifier)
        {
            string identifierValue = identifier.Value;
            if (identifierValue == null || identifierValue.Length != 1)
            {
                throw new SyntaxErrorException(_formula, identifier.SourcePosition, $"Variable name must be a single letter.");
            }

            identifierValue = identifierValue.ToUpperInvariant();
            const int codeOfLetterA = 'A';
            char identifierChar = identifierValue[0];
            int identifierCharCode = identifierChar;
            int indexValue = identifierCharCode - codeOfLetterA;

            if (indexValue < 0 || indexValue > 25)
            {
                throw new SyntaxErrorException(_formula, identifier.SourcePosition, $"Invalid variable index obtained from identifier.");
            }

            return indexValue;
        }

        Node CreateSubtree(int tokenIndex)
        {
            Token token = _tokens[tokenIndex];
            OperatorSymbol rootToken;

            if (!(token is OperatorSymbol))
                throw new SyntaxErrorException(_formula, token.SourcePosition, "Unexpected token type. Expected an operator.");
            else
                rootToken = (OperatorSymbol)token;

            const int start = 0;
            // The operator token itself belongs to neither side. For tokens A + B with tokenIndex
            // 1, left is [A] (length 1) and right starts at 2 with length 3 - 1 - 1 = 1, giving
            // [B].
            int lengthOfLeft = tokenIndex;

            int startOfRight = tokenIndex + 1;
            int lengthOfRight = _tokens.Count - tokenIndex - 1;

            List<Token> leftTokens = _tokens.GetRange(start, lengthOfLeft);
            List<Token> rightTokens = _tokens.GetRange(startOfRight, lengthOfRight);

            return CreateSubtree(rootToken, leftTokens, rightTokens);
        }

        Node CreateSubtree(OperatorSymbol rootToken, List<Token> leftTokens, List<Token> rightTokens)
        {
            // An operator with nothing before it, as in "-A", can only be a prefix.
            if (leftTokens.Count == 0)
            {
                return CreateSubtreeForUnaryPrefixOperator(rootToken, rightTokens);
            }
            else
            {
                return CreateSubtreeForBinaryInfixOperator(rootToken, leftTokens, rightTokens);
            }
        }

        Node CreateSubtreeForUnaryPrefixOperator(OperatorSymbol rootToken, List<Token> rightTokens)
        {
            // Only + and - may appear as prefixes, so "*A" reports a missing operand at the
            // operator.
            bool isSupported = rootToken.Value == OperatorSymbolType.Plus || rootToken.Value == OperatorSymbolType.Minus;
            if (!isSupported)
            {
                throw new MissingOperandException(_formula, rootToken.SourcePosition);
            }

            var rightParser = new Parser();
            Node rightNode = rightParser.ParsePart(_formula, rightTokens, _tokensByNode);

            // Unary plus adds no node and returns the operand itself. Unary minus wraps the
            // operand in a NegationNode that is mapped to the minus token.
            if (rootToken.Value == OperatorSymbolType.Plus)
            {
                return rightNode;
            }

            Node minusNode = new NegationNode();
            minusNode.Children = new List<Node>() { rightNode };
            _tokensByNode.Add(minusNode, rootToken);

            return minusNode;
        }

        Node CreateSubtreeForBinaryInfixOperator(OperatorSymbol rootToken, List<Token> leftTokens, List<Token> rightTokens)
        {
            // Catches a trailing operator, as in "A+", where the right side is empty.
            if (leftTokens.Count == 0 || rightTokens.Count == 0)
            {
                throw new MissingOperandException(_formula, rootToken.SourcePosition);
            }

            // Left is parsed before right, and they are added to the node in that order, which
            // keeps operand order for subtraction and division.
            var leftParser = new Parser();
            Node leftNode = leftParser.ParsePart(_formula, leftTokens, _tokensByNode);

            var rightParser = new Parser();
            Node rightNode = rightParser.ParsePart(_formula, rightTokens, _tokensByNode);

            Node mainNode = null;
            switch (rootToken.Value)
            {
                case OperatorSymbolType.Plus:
                    mainNode = new AdditionNode();
                    break;
                case OperatorSymbolType.Minus:
                    mainNode = new SubtractionNode();
                    break;
                case OperatorSymbolType.Times:
                    mainNode = new MultiplicationNode();
                    break;
                case OperatorSymbolType.Division:
                    mainNode = new DivisionNode();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            mainNode.Add(leftNode, rightNode);
            _tokensByNode.Add(mainNode, rootToken);

            return mainNode;
        }

        /// <summary>
        /// Chooses the split point: the token with the lowest precedence at the shallowest
        /// parenthesis depth. Parenthesis tokens are never chosen.
        /// </summary>
        int FindTokenOfRootNode()
        {
            if (_tokens == null || _tokens.Count == 0)
                throw new InvalidOperationException();

            // We have the lowest precedence or active paranthesis level of the operator.
            // A subtree with a lower value has to have the token with the minimum precedence within (!) the subtrees.

            int rootIndex = Int32.MinValue;
            // The first non-parenthesis token always sets minDepth, because any depth is below
            // Int32.MaxValue.
            int minDepth = Int32.MaxValue;
            int minPrecedence = Int32.MaxValue;

            int currentDepth = 0;

            for (int i = 0; i < _tokens.Count; i++)
            {
                var token = _tokens[i];
                if (token is OpenParanthesis)
                {
                    currentDepth++;
                    continue;
                }
                else if (token is ClosedParanthesis)
                {
                    currentDepth--;
                    continue;
                }

                // Reaching a shallower depth discards candidates found deeper, so in "(A+B)*C" the
                // * outranks the + inside the parentheses.
                if (currentDepth < minDepth)
                {
                    minDepth = currentDepth;
                    minPrecedence = Int32.MaxValue;
                }

                // Using <= lets a later token win a tie, so in "A-B-C" the second minus becomes
                // the root, and A-B is parsed as the left subtree.
                if (currentDepth <= minDepth && token.Precedence <= minPrecedence)
                {
                    minPrecedence = token.Precedence;
                    rootIndex = i;
                }
            }

            // The sentinel survives only when every token is a parenthesis, since any other token
            // is always selected at least once.
            if (rootIndex == Int32.MinValue)
                throw new SyntaxErrorException(_formula, _tokens.First().SourcePosition, "No root token found for subtree.");

            var selectedToken = _tokens[rootIndex];
            bool condition = selectedToken is OperatorSymbol;
            if (!condition)
            {
                throw new SyntaxErrorException(_formula, selectedToken.SourcePosition, "Root token is not an operator.");
            }

            return rootIndex; // Where to make the cut (among the list of tokens)
        }

        string _formula;
        List<Token> _tokens;
        /// <summary>
        /// Keyed by object identity, so each node instance keeps its own token even when two nodes
        /// are otherwise equal. Nested parsers receive and fill this same instance.
        /// </summary>
        Dictionary<Node, Token> _tokensByNode = new Dictionary<Node, Token>(new IdentityEqualityComparer<Node>());
    }
}
