/*
 * Turns an equation string into a tree of MathNode objects and records which variables, registers,
 * channels, constants and lookup tables the equation names. Parse clears earlier results and calls
 * ParseString, which tokenises the text and passes it to the recursive ParseTokens. ParseTokens
 * builds a flat linked list of operand and operator nodes for each parenthesis level, calling
 * helper methods for channels, registers, tables, constants, polynomials and colours. It then
 * collapses that list in fixed precedence passes until one node with a value remains. Names are
 * resolved through the ITokenResolver given to the constructor, and each accepted name is added
 * once to per-instance lists that the public collections expose read-only. Every failure is raised
 * as a ParseException that carries start and end positions in the original text, and the nodes
 * already built at the failing level are disposed first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DordaVio.Utils;

#pragma warning disable 1591

namespace DordaVio.Calibration
{
    /// <summary>
    /// This object implements important functions such as parsing formulas from the UI into objects that can
    /// later on perform arithmetic. 
    /// 
    /// Because of the need to gracefully deal with faults, this is a painfully more complex set of objects than one would 
    /// expect.
    /// 
    /// We also can't easily auto-generate this code because it has side effects and doing something gracefully has some finickish
    /// requirements that would be difficult to reconcile using the YACC compiler.
    /// </summary>
    [Obsolete("DordaVio.Calibration.Parser.EquationParser should now be used")]
    public class EquationParser
    {
        //////////////////////////////////////////////////////////////////////////
        // Public members.
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Initializes a new instance of the calibration EquationParser class.
        /// </summary>
        /// <param name="resolver">Token resolver class, which will resolve tokens to their corresponding calibration object (e.g. sensor, sensor value, detector, etc...)</param>
        public EquationParser(ITokenResolver resolver)
        {

            // The resolver is used for every channel, variable, constant and table name, so a
            // missing one is rejected here rather than at the first lookup during Parse.
            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            m_resolver = resolver;
        }

        /// <summary>
        /// The equation to parse.
        /// </summary>
        public string Equation
        {
            get
            {
                return m_equation;
            }
            set
            {
                // Assigning the same text keeps the earlier Result and name lists. A different
                // text discards them, so Result is null until Parse runs again.
                if (m_equation != value)
                {
                    m_equation = value;
                    ClearResults();
                }
            }
        }

        /// <summary>
        /// Gets the result of the parse, after <see cref="Parse"/> has been called.
        /// </summary>
        public MathNode Result
        {
            // Null until a Parse succeeds. ClearResults resets it before each parse, so after a
            // failed Parse it stays null.
            get;
            private set;
        }

        /// <summary>
        /// Gets the collection of variables that were found while parsing.
        /// </summary>
        public ICollection<string> Variables
        {
            get
            {
                // Each call wraps the live list rather than copying it. A collection taken earlier
                // therefore reflects later parses, including being emptied when the equation
                // changes.
                return new System.Collections.ObjectModel.ReadOnlyCollection<string>(m_variables);
            }
        }

        /// <summary>
        /// Register names in the order they were first met. A name's position in this list is its
        /// slot, which decides the PushY or PopY operator emitted for it, and the list never holds
        /// more than seven names.
        /// </summary>
        public ICollection<string> Registers
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<string>(m_registers);
            }
        }

        /// <summary>
        /// Gets the collection of channel names that were found while parsing.
        /// </summary>
        public ICollection<string> Channels
        {
            get
            {
                // Channel names as written between brackets, trimmed, each listed once.
                return new System.Collections.ObjectModel.ReadOnlyCollection<string>(m_channels);
            }
        }

        /// <summary>
        /// Gets the collection of constant names that were found while parsing.
        /// </summary>
        public ICollection<string> Constants
        {
            get
            {
                // Names of constants that the resolver accepted inside constant(...), each listed
                // once.
                return new System.Collections.ObjectModel.ReadOnlyCollection<string>(m_constants);
            }
        }

        /// <summary>
        /// One entry per table name and input count, added once the table resolved to a LutNode.
        /// Repeats are filtered with the list's Contains, so the equality of LookupTableInfo
        /// decides what counts as a duplicate.
        /// </summary>
        public ICollection<LookupTableInfo> LookupTables
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<LookupTableInfo>(m_lookupTables);
            }
        }

        /// <summary>
        /// Parses the equation. Throws instances of <see cref="ParseException"/> when parsing errors occur.
        /// </summary>
        public void Parse()
        {
            // Clearing first keeps names from a previous parse out of this one. Parsing starts at
            // offset 0, so error positions index the equation text directly.
            ClearResults();
            Result = ParseString(m_equation, 0);
        }

        //////////////////////////////////////////////////////////////////////////
        // Private members.
        //////////////////////////////////////////////////////////////////////////

        // Private data members.
        private readonly ITokenResolver m_resolver;
        /// <summary>
        /// These lists are filled during parsing and shared by every nested ParseString call. Names
        /// used inside table, polynomial and colour arguments are therefore recorded as well.
        /// </summary>
        private readonly List<string> m_variables = new List<string>();
        private readonly List<string> m_registers = new List<string>();
        private readonly List<string> m_channels = new List<string>();
        private readonly List<string> m_constants = new List<string>();
        private readonly List<LookupTableInfo> m_lookupTables = new List<LookupTableInfo>();
        private string m_equation;

        // Private operator strings. Note: the order of these strings is important whenever substrings
        // are present in different token strings. The larger token strings must
        // come first in the list. Also, any new tokens added to this list will need
        // to be added to OperatorDefinitions.
        private static readonly string[] s_tokenList = {"//",
                    "/*",
                    "*/",
                    "<<",
                    ">>",
                    "<=",
                    ">=",
                    "==",
                    "!=",
                    "&&",
                    "||",
                    "^^",
                    "*",
                    "+",
                    "-",
                    "~",
                    "!",
                    "/",
                    "%",
                    "<",
                    ">",
                    "&",
                    "^",
                    "|",
                    "(",
                    ")",
                    ",",
                    ";",
                    "[",
                    "]",
                    "@",
                    "#"};

        // Private constant maximum register count.
        private const int s_maxRegisters = 7;

        // Standard register names defined in the LLR/RTS
        private static readonly string[] s_standardRegisters =
        {"a0", "a1", "a2", "a3", "a4", "a5", "a6"};

        /// <summary>
        /// Used only for declared register names. The whole name must be ASCII letters, digits or
        /// underscores, so 'gain_2' passes while 'gain-2' and an empty name fail.
        /// </summary>
        private static readonly Regex s_registerNameRegex =
            new Regex("^[a-zA-Z0-9_]+$", RegexOptions.Compiled);

        /// <summary>
        /// Look-up table of the operators we implement, keyed with a
        /// string of the operator to automate the parser building.
        /// </summary>
        private Dictionary<string, OperatorDefinition> OpList
        {
            get
            {
                // Built on first access from OperatorDefinitions.StandardOperators and then shared
                // by all instances. If two definitions share a token, the later one replaces the
                // earlier. ParseTokens looks up the lower-cased token, so only lower-case keys can
                // ever match.
                if (s_opList == null)
                {
                    s_opList = new Dictionary<string, OperatorDefinition>(OperatorDefinitions.StandardOperators.Length);
                    foreach (var opDef in OperatorDefinitions.StandardOperators)
                    {
                        s_opList[opDef.Token] = opDef;
                    }
                }
                return s_opList;
            }
        }
        /// <summary>
        /// Static cache behind OpList. It stays null until the first lookup.
        /// </summary>
        static Dictionary<string, OperatorDefinition> s_opList = null;

        /// <summary>
        /// Deals with unary operations. These are prefixed before their operands.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseUnary(LinkedList<MathNode> nodeList)
        {
            // We do this in reverse order so that all the unary operators fo the previous
            // operand are processed first, allowing the compounding of unary operators.
            for (var iterator = nodeList.Last; iterator != null; iterator = iterator.Previous)
            {
                var node = iterator.Value;
                // Operands, and operators that an earlier collapse already gave a value, are
                // skipped. Only bare operator nodes are considered.
                if (!node.HasValue)
                {
                    switch (node.MathOperator)
                    {
                        // A minus is unary when nothing precedes it or the preceding node is still
                        // a bare operator. In '2*-3' the node before '-' is '*', so the minus
                        // becomes Neg. In '2-3' it follows 2, so it is left for CollapseAdds.
                        case MathOperator.Minus:
                            // An 'optimization'.
                            var previousIterator = iterator.Previous;
                            if (previousIterator == null || previousIterator.Value.HasValue == false)
                            {
                                // The Minus node is replaced in place by a new Neg node with the
                                // same text span, and the old node is disposed. The linked-list
                                // position stays valid, so the loop's step to Previous still
                                // works.
                                var unaryNode = new UnaryNode();
                                unaryNode.MathOperator = MathOperator.Neg;
                                unaryNode.StartPos = node.StartPos;
                                unaryNode.EndPos = node.EndPos;
                                node.Dispose();
                                iterator.Value = unaryNode;
                                // CollapseNode receives the list and this node's position so it
                                // can take the operand that follows. Because the scan runs right
                                // to left, in '- -3' the right minus is handled before the left
                                // one.
                                unaryNode.CollapseNode(ref nodeList, iterator);
                            }
                            break;
                        // Logical and bitwise not are always prefix, so they collapse without the
                        // neighbour test that Minus needs.
                        case MathOperator.Lnot:
                        case MathOperator.Anot:
                            node.CollapseNode(ref nodeList, iterator);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Collapses simple binary operator expressions.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        /// <param name="operators">A list of operators to search for.</param>
        private static void Collapse(LinkedList<MathNode> nodeList, List<MathOperator> operators)
        {
            // Note that we need to examine the destination operand, i.e. the one on the left.
            // Therefore we iterate first first to last, so that nested operators are
            // traversed in reverse order, but not unary operators.
            for (var iterator = nodeList.First; iterator != null; iterator = iterator.Next)
            {
                var node = iterator.Value;

                // Only bare operators in the requested set are collapsed. Scanning first to last
                // means that, of two operators with equal precedence, as in '8-2-1', the left one
                // is handled before the right.
                if (!node.HasValue && operators.Contains(node.MathOperator))
                {
                    node.CollapseNode(ref nodeList, iterator);
                }
            }
        }

        /// <summary>
        /// Collapses multiply and divide operators.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseMults(LinkedList<MathNode> nodeList)
        {
            // Each Collapse helper builds a fresh operator set and runs one pass over the list.
            // ParseTokens calls them in a fixed order: unary, then multiply and divide, add and
            // subtract, shifts, relational, equality, bitwise and, xor and or, logical and, xor
            // and or, and finally sequence. That order gives the operators their precedence.
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Mult);
            operators.Add(MathOperator.Div);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses add and subtract operators.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseAdds(LinkedList<MathNode> nodeList)
        {
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Plus);
            operators.Add(MathOperator.Minus);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses shift operators.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseShifts(LinkedList<MathNode> nodeList)
        {
            // Shl and Ashr bind more loosely than + and - because this pass runs after
            // CollapseAdds.
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Shl);
            operators.Add(MathOperator.Ashr);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses relational comparison operators.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseComparisons(LinkedList<MathNode> nodeList)
        {
            // Gt, Ge, Lt and Le share one pass and so one precedence level. That level binds
            // tighter than == and !=, which are collapsed in the next pass.
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Gt);
            operators.Add(MathOperator.Ge);
            operators.Add(MathOperator.Lt);
            operators.Add(MathOperator.Le);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses equality comparison operators.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseEquality(LinkedList<MathNode> nodeList)
        {
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Eq);
            operators.Add(MathOperator.Ne);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses bitwise and operator.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseBand(LinkedList<MathNode> nodeList)
        {
            // Bitwise and, xor and or each get their own pass, so '&' binds tighter than '^',
            // which binds tighter than '|'.
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Aand);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses bitwise xor operator.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseBxor(LinkedList<MathNode> nodeList)
        {
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Axor);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses bitwise or operator.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseBor(LinkedList<MathNode> nodeList)
        {
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Aor);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses logical and operator.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseBland(LinkedList<MathNode> nodeList)
        {
            // The logical operators follow the same pattern after all the bitwise ones: '&&' binds
            // tighter than '^^', which binds tighter than '||'.
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Land);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses logical xor operator.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseBlxor(LinkedList<MathNode> nodeList)
        {
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Lxor);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses logical or operator.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseBlor(LinkedList<MathNode> nodeList)
        {
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Lor);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Collapses sequence operator, this make it possible to have multiple expressions separated by a semi-colon.
        /// </summary>
        /// <param name="nodeList">List of MathNode to be collapsed.</param>
        private static void CollapseSequence(LinkedList<MathNode> nodeList)
        {
            // The sequence pass runs last, so ';' separates whole expressions. In 'a+1; b' each
            // side is fully collapsed before the two are joined.
            var operators = new List<MathOperator>();
            operators.Add(MathOperator.Seq);
            Collapse(nodeList, operators);
        }

        /// <summary>
        /// Parses a null-terminated string.
        /// </summary>
        /// <param name="equation">String to parse.</param>
        /// <param name="startOffset">The offset in the string where to start parsing. All preceding characters are ignored.</param>
        /// <returns>The resulting MathNode. Note that this isn't necessarily an EquationNode if the expression is so simple that it doesn't require one.</returns>
        private MathNode ParseString(string equation, int startOffset)
        {
            // Null, empty and whitespace-only text is reported as 'No expression' at the given
            // offset. This includes the null first operand ParsePolynomial passes when it has no
            // operands.
            if (String.IsNullOrWhiteSpace(equation))
            {
                throw new ParseException(startOffset, startOffset, "No expression");
            }

            if (startOffset > 0)
            {
                // Nested calls parse a slice of a larger equation. Padding with startOffset spaces
                // makes token offsets match the full text: an argument 'x+1' starting at 10
                // becomes ten spaces plus 'x+1', so 'x' is reported at 10.
                equation = equation.PadLeft(startOffset + equation.Length);
            }

            if (equation.Contains(";;"))
            {
                // Two semicolons in a row are rejected before tokenising. The error spans the
                // first such pair.
                int errorPosition = equation.IndexOf(";;");
                throw new ParseException(errorPosition, errorPosition + 1, "Missing right operator");
            }

            // Fill token parser's token list.
            TokenParser tokenParser = new TokenParser(s_tokenList, " \t\r\n");
            // The tokenizer splits on the operator strings in s_tokenList and on space, tab, CR
            // and LF.
            tokenParser.SetString(equation);

            // The parenthesis depth starts at zero for each string. Nested ParseString calls for
            // table, polynomial and colour arguments therefore track their brackets apart from the
            // outer text.
            int parenthesisCount = 0;
            MathNode result = ParseTokens(tokenParser, ref parenthesisCount, null);
            return result;
        }

        /// <summary>
        /// Reads tokens until one of these ends the level: the end of the text, a closing
        /// parenthesis at this level, a comma inside a function, or a ';' ending a register
        /// assignment. What it read is collapsed into one node. With no function, that node is
        /// returned; with a function, it is inserted at the front of the function's argument list
        /// and null is returned. Recursion handles each '(' and each further argument.
        /// parenthesisCount is shared by reference so callers can see whether the matching ')' was
        /// consumed.
        /// </summary>
        private MathNode ParseTokens(TokenParser tokenParser, ref int parenthesisCount, NaryNode function, bool isAssignmentOperation = false)
        {
            // Holds the nodes for this nesting level only. If a ParseException escapes, every node
            // still in this list is disposed before the exception is rethrown.
            var nodeList = new LinkedList<MathNode>();

            try
            {
                string tok = string.Empty;
                // current holds the node built for the latest token and is appended after the
                // branch chain. Branches that yield null, such as a function call or a register
                // declaration, add nothing.
                MathNode current = null;
                // The offset where this level began. It places 'No expression' and similar errors
                // and is moved past comments.
                int currentPosition = tokenParser.TokenOffset;

                while (tokenParser.NextToken(ref tok))
                {
                    // TokenOffset is treated as the position just past the token, so subtracting
                    // the length gives where the token starts.
                    int previousPosition = tokenParser.TokenOffset - tok.Length;

                    // Handle channel name specified in brackets.
                    if (tok == "[")
                    {
                        // A bracketed channel name may contain spaces and operator characters.
                        // Every token up to ']' is taken, and the name is the raw text from '[' to
                        // the end of the last token, trimmed, so '[ Oil Temp ]' gives 'Oil Temp'.
                        bool done = false;
                        int startChannel = tokenParser.TokenOffset;
                        int endChannel = currentPosition;
                        string channel = string.Empty;
                        string nextToken = string.Empty;
                        while (tokenParser.NextToken(ref nextToken))
                        {
                            if (nextToken == "]")
                            {
                                done = true;
                                break;
                            }
                            else
                            {
                                // Keep track of previous good channel name.
                                endChannel = tokenParser.TokenOffset;
                                // Re-slicing the buffer on each token keeps the original spacing
                                // inside the name instead of joining the tokens.
                                channel = tokenParser.InitialBuffer.Substring(previousPosition + 1, endChannel - (previousPosition + 1));
                                channel = channel.Trim();
                            }
                        }
                        // An empty name is checked before a missing ']'. '[]' and a lone '[' both
                        // give 'Channel name expected'.
                        if (channel.Length != 0)
                        {
                            if (done)
                            {
                                // Can we resolve the channel name to a node?
                                if (m_resolver.ResolveChannel(channel, out current))
                                {
                                    current.StartPos = currentPosition;
                                    current.EndPos = tokenParser.TokenOffset;
                                }
                                else
                                {
                                    string error = string.Format(CultureInfo.CurrentCulture, "Invalid channel '{0}'", channel);
                                    throw new ParseException(previousPosition, tokenParser.TokenOffset, error);
                                }

                                // Make sure we don't insert a duplicate channel name.
                                if (!m_channels.Contains(channel))
                                {
                                    // A channel is recorded only after the resolver accepted it,
                                    // and only once however often it appears.
                                    m_channels.Add(channel);
                                }
                            }
                            else
                            {
                                throw new ParseException(endChannel, tokenParser.TokenOffset, "Expected ]");
                            }
                        }
                        else
                        {
                            throw new ParseException(startChannel + 1, tokenParser.TokenOffset, "Channel name expected");
                        }
                    }
                    else if (tok == "]")
                    {
                        // A ']' outside a channel name is always an error.
                        throw new ParseException(currentPosition, tokenParser.TokenOffset, "Invalid expression term ']'");
                    }
                    else if (tok == "(")
                    {
                        // startingParenthesis keeps the depth before this '('. The nested call
                        // must bring the shared counter back to this value by consuming the
                        // matching ')'.
                        int startingParenthesis = parenthesisCount++;
                        // Handle possible function call.
                        LinkedListNode<MathNode> lastNode = nodeList.Last;
                        var lastItem = lastNode != null ? lastNode.Value : null;
                        // Any preceding node other than a function node or a table node makes this
                        // parenthesis plain grouping, whether that node is an operand or an
                        // operator. lastItem is cleared below, so the nested parse returns its
                        // node instead of filling a function.
                        if (lastItem != null && !(lastItem is NaryNode) && !(lastItem is LutNode))
                        {
                            // We are allowed to call registers but in a special way:
                            //   @name(val) => Turns in to name @- val, i.e. register assignment operation
                            var register = lastItem as RegisterNode;
                            if (register != null)
                            {
                                // Register operators come in steps of two from PushY, so halving
                                // the distance gives the register's slot in m_registers. The slot
                                // decides which of the two error messages applies.
                                var registerIndex = (((int) register.MathOperator) - (int)MathOperator.PushY)/2;
                                var isStandardRegister = s_standardRegisters.Contains(m_registers[registerIndex]);
                                if (isStandardRegister)
                                {
                                    throw new ParseException(tokenParser.TokenOffset, tokenParser.TokenOffset,
                                        "Register used like an operator. To set the value of a standard register, remove the '@', or use the assignment operator '='.");
                                }
                                else
                                {
                                    throw new ParseException(tokenParser.TokenOffset, tokenParser.TokenOffset,
                                        "Register used like an operator. To set the value of a named register, use the assignment operator '='.");
                                }
                            }
                            else
                            {
                                lastItem = null;
                            }
                        }

                        // For a call, the nested parse fills the function's argument list and
                        // returns null. For grouping, it returns the inner expression, which is
                        // appended like any operand.
                        current = ParseTokens(tokenParser, ref parenthesisCount, lastItem as NaryNode);

                        // Check for proper parenthesis closure.
                        if (parenthesisCount != startingParenthesis)
                        {
                            // Reached when the nested parse ran out of tokens before its ')'. For
                            // '(1+2' the depth is still 1 against a starting value of 0.
                            throw new ParseException(tokenParser.TokenOffset, tokenParser.TokenOffset, "Expected )");
                        }

                        // Check for function operand count.
                        if (lastItem is NaryNode)
                        {
                            var naryNode = (NaryNode) lastItem;
                            // The argument count must match the definition exactly. The If
                            // operator is shown to the user as 'Choose'.
                            if (naryNode.OpCount != naryNode.MathNodeList.Count)
                            {
                                string functionName = (naryNode.MathOperator == MathOperator.If) ? "Choose" : naryNode.MathOperator.ToString();
                                throw new ParseException(naryNode.StartPos, tokenParser.TokenOffset, String.Format("Function '{0}' does not take {1} parameters ({2} expected)", functionName, naryNode.MathNodeList.Count, naryNode.OpCount));
                            }

                            // The function node's span is extended to cover its closing
                            // parenthesis.
                            naryNode.EndPos = tokenParser.TokenOffset;
                        }
                    }
                    else if (tok == "," && function != null)
                    {
                        // A comma inside a call parses all remaining arguments recursively. Each
                        // level inserts its own argument at index 0 after the deeper levels
                        // finish, so 'f(a,b,c)' ends as [a,b,c]. Comparing counts catches an empty
                        // trailing argument: in 'f(a,)' the deeper parse meets ')' having read
                        // nothing, adds nothing, and 'Null argument' is raised.
                        int nullCount = function.MathNodeList.Count;
                        current = ParseTokens(tokenParser, ref parenthesisCount, function);
                        int newCount = function.MathNodeList.Count;
                        if (nullCount == newCount)
                        {
                            throw new ParseException(previousPosition, tokenParser.TokenOffset, "Null argument");
                        }
                        else
                        {
                            // The deeper parse already consumed the closing ')'. This level stops
                            // reading and only collapses and inserts its own argument.
                            break;
                        }
                    }
                    else if (tok == ")")
                    {
                        // A ')' with no open parenthesis, as in '1)', drives the depth below zero
                        // and is rejected. Otherwise it ends this level.
                        parenthesisCount--;
                        if (parenthesisCount < 0)
                        {
                            throw new ParseException(previousPosition, tokenParser.TokenOffset, "Invalid expression term ')'");
                        }
                        else
                        {
                            break;
                        }
                    }
                    else if (tok == "@")
                    {
                        // '@name' reads or assigns a register. For an assignment, ParseRegister
                        // appends the assignment node to this list itself.
                        current = ParseRegister(tokenParser, currentPosition, ref parenthesisCount, nodeList);
                    }
                    else if (tok == "#")
                    {
                        // '#name(...)' is the short table form. The token after '#' is the table
                        // name, and the parenthesised list holds only the inputs.
                        string name = string.Empty;
                        if (tokenParser.NextToken(ref name))
                        {
                            current = ParseLut(tokenParser, currentPosition, previousPosition, name);
                        }
                        else
                        {
                            throw new ParseException(currentPosition, tokenParser.TokenOffset, "Lookup table name expected");
                        }
                    }
                    else if (tok == "//")
                    {
                        // one line comment
                        tokenParser.NextLine();
                        // The rest of the line is skipped and this level's start moves past the
                        // comment. continue stops the previous current node from being appended a
                        // second time.
                        currentPosition = tokenParser.TokenOffset;
                        continue;
                    }
                    else if (tok == "/*")
                    {
                        // start multi-line comment
                        bool seenEndOfComment = false;
                        while (tokenParser.NextToken(ref tok))
                        {
                            if (tok == "*/")
                            {
                                // end multi-line comment
                                seenEndOfComment = true;
                                break;
                            }
                        }
                        if (!seenEndOfComment)
                        {
                            throw new ParseException(tokenParser.TokenOffset, tokenParser.TokenOffset, "Expected */");
                        }
                        // As with '//', continue stops the previous current node from being
                        // appended again.
                        currentPosition = tokenParser.TokenOffset;
                        continue;
                    }
                    else
                    {
                        // toClose is set when a ';' ends a register assignment value. It tells
                        // this level to stop without creating a node.
                        var toClose = false;
                        // Keywords and operator names are matched case-insensitively through
                        // lower-casing. Variable names below still use the token as written.
                        var operatorName = tok.ToLower();
                        if (operatorName == "lut")
                        {
                            // The 'lut(' form passes no name, so ParseLut takes the name from the
                            // first operand.
                            current = ParseLut(tokenParser, currentPosition, previousPosition, null);
                        }
                        else if (operatorName == "constant")
                        {
                            // 'constant(name)' resolves a named constant through the resolver.
                            current = ParseConstant(tokenParser, currentPosition, previousPosition);
                        }
                        else if (operatorName == "register")
                        {
                            string name = string.Empty;
                            // 'register' must be followed directly by '@' and a name.
                            // ParseRegister is told this is a declaration.
                            if (tokenParser.NextToken(ref name) && name == "@")
                            {
                                current = ParseRegister(tokenParser, currentPosition, ref parenthesisCount, nodeList, true);
                            }
                            else
                            {
                                // The error span covers the token that was read instead of '@'.
                                throw new ParseException(tokenParser.TokenOffset - (name != null ? name.Length : 0), tokenParser.TokenOffset, "Expected @");
                            }
                        }
                        else if (operatorName == "poly")
                        {
                            // 'poly(', 'argb(', 'rgb(' and 'color(' each build their node in a
                            // dedicated helper that reads the whole argument list itself.
                            current = ParsePolynomial(tokenParser, currentPosition, previousPosition);
                        }
                        else if (operatorName == "argb")
                        {
                            current = ParseColor(tokenParser, currentPosition, previousPosition, true);
                        }
                        else if (operatorName == "rgb")
                        {
                            current = ParseColor(tokenParser, currentPosition, previousPosition, false);
                        }
                        else if (operatorName == "color")
                        {
                            current = ParseNamedColor(tokenParser, currentPosition, previousPosition);
                        }
                        else
                        {
                            // Look in token dictionary.
                            OperatorDefinition opDef;
                            // Names not in the operator table fall through to the variable, hex
                            // and decimal checks below.
                            if (OpList.TryGetValue(operatorName, out opDef))
                            {
                                switch (opDef.MathOperatorType)
                                {
                                    case MathOperatorType.Multi:
                                        // A multi-argument operator starts as an empty NaryNode
                                        // expecting ArgumentCount arguments. The '(' that follows
                                        // fills it.
                                        var nary = new NaryNode();
                                        nary.OpCount = opDef.ArgumentCount;
                                        current = nary;
                                        break;
                                    case MathOperatorType.Binary:
                                        // use of semi-colon can be confusing in the expression builder. We prevent it's use in this context
                                        if (opDef.MathOperator == MathOperator.Seq)
                                        {
                                            // At any parenthesis depth above zero, ';' is an
                                            // error, as in '(a; b)'.
                                            if (parenthesisCount > 0)
                                            {
                                                throw new ParseException(currentPosition, tokenParser.TokenOffset, "Invalid expression term ';'");
                                            }
                                            // During a register assignment, a ';' marks the end of
                                            // the value. An empty value, as in '@r = ;', is an
                                            // error. Otherwise the loop stops so the assignment
                                            // can finish, and ParseRegister adds a Seq node in
                                            // place of this ';'.
                                            if (isAssignmentOperation)
                                            {
                                                if (!nodeList.Any())
                                                {
                                                    throw new ParseException(currentPosition, tokenParser.TokenOffset, "Invalid expression term ';'");
                                                }

                                                // Unwind back up the parse stack
                                                toClose = true;
                                                break;
                                            }
                                        }
                                        // Outside those cases ';' is an ordinary binary Seq
                                        // operator, joined by the last collapse pass.
                                        current = new BinaryNode();
                                        break;
                                    case MathOperatorType.Unary:
                                        current = new UnaryNode();
                                        break;
                                }

                                if (toClose)
                                {
                                    break;
                                }

                                current.StartPos = previousPosition;

                                // handle named registers
                                switch (opDef.MathOperator)
                                {
                                    // Table entries for the fixed register pops are remapped to
                                    // the slot their register name occupies. The name is rebuilt
                                    // from the operator's distance to PopY in steps of two and
                                    // registered. The operator is then set to PopY plus twice that
                                    // name's position. If the name comes out as 'a3' and it is the
                                    // first register seen, it takes slot 0 and is emitted as PopY.
                                    case MathOperator.PopY:
                                    case MathOperator.PopA1:
                                    case MathOperator.PopA2:
                                    case MathOperator.PopA3:
                                    case MathOperator.PopA4:
                                    case MathOperator.PopA5:
                                    case MathOperator.PopA6:
                                        var name = "a" + (((int)opDef.MathOperator - (int)MathOperator.PopY) / 2).ToString();
                                        AddRegister(name, previousPosition, tokenParser.TokenOffset);
                                        current.MathOperator = (MathOperator)(((int)MathOperator.PopY) + (2 * m_registers.IndexOf(name)));
                                        break;
                                    default:
                                        current.MathOperator = opDef.MathOperator;
                                        break;
                                }
                            }
                            // Is it a variable?
                            else if (!m_resolver.ResolveVariable(tok, out current))
                            {
                                // Is it a hex constant?
                                if (tok.StartsWith("0x"))
                                {
                                    // Try to convert to double.
                                    try
                                    {
                                        // Hex literals start with lower-case '0x' and must fit a
                                        // 32-bit unsigned value. '0xFF' gives 255, while
                                        // '0x100000000', a bare '0x' or a non-hex digit all become
                                        // 'Invalid hex value'.
                                        uint value = uint.Parse(tok.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                                        current = new ConstNode(value);
                                        // Only StartPos is set here. EndPos is set when the node
                                        // is appended below the branch chain.
                                        current.StartPos = previousPosition;
                                    }
                                    catch
                                    {
                                        throw new ParseException(previousPosition, tokenParser.TokenOffset, String.Format("Invalid hex value: {0}", tok));
                                    }
                                }
                                else
                                {
                                    // Is it a constant?
                                    try
                                    {
                                        // Other literals are read with the invariant culture, so
                                        // '1.5' is valid whatever the machine's locale. Anything
                                        // that still fails is reported as 'Bad token', including
                                        // '0X10' with an upper-case X.
                                        double value = Convert.ToDouble(tok, CultureInfo.InvariantCulture);
                                        current = new ConstNode(value);
                                        current.StartPos = previousPosition;
                                    }
                                    catch
                                    {
                                        // Bad token type.
                                        throw new ParseException(previousPosition, tokenParser.TokenOffset, String.Format("Bad token: {0}", tok));
                                    }
                                }
                            }
                            else if (!m_variables.Contains(tok))
                            {
                                // Only names the resolver accepted reach this list, each once.
                                m_variables.Add(tok);
                            }
                        }
                    }
                    // previousPosition is reused here as the end of the token just handled, and it
                    // becomes the appended node's EndPos.
                    previousPosition = tokenParser.TokenOffset;
                    if (current != null)
                    {
                        // Save position.
                        current.EndPos = previousPosition;
                        // Add the node.
                        nodeList.AddLast(current);
                    }
                }

                // Check for function operand count.
                {
                    // Catches a function name that is the last term and has no argument list. A
                    // two-argument name at the end of the text is reported as not taking 0
                    // parameters.
                    var naryNode = current as NaryNode;
                    if (naryNode != null && naryNode.OpCount != naryNode.MathNodeList.Count)
                    {
                        string functionName = (naryNode.MathOperator == MathOperator.If) ? "Choose" : naryNode.MathOperator.ToString();
                        throw new ParseException(naryNode.StartPos, tokenParser.TokenOffset, String.Format("Function '{0}' does not take {1} parameters ({2} expected)", functionName, naryNode.MathNodeList.Count, naryNode.OpCount));
                    }
                }

                // Collapse operands.
                // First unary operators.
                CollapseUnary(nodeList);

                // Next, multiply.
                CollapseMults(nodeList);

                // Next, addition.
                CollapseAdds(nodeList);

                // Next, shifts.
                CollapseShifts(nodeList);

                // Next, comparisons.
                CollapseComparisons(nodeList);

                // Next, equality.
                CollapseEquality(nodeList);

                // Next, bitwise and.
                CollapseBand(nodeList);

                // Next, bitwise xor.
                CollapseBxor(nodeList);

                // Next, bitwise or.
                CollapseBor(nodeList);

                // Next, logical and.
                CollapseBland(nodeList);

                // Next, logical xor.
                CollapseBlxor(nodeList);

                // Next, logical or.
                CollapseBlor(nodeList);

                // Next, sequence.
                CollapseSequence(nodeList);

                // Root node should be the only one left.

                // First check that the list isn't empty
                if (!nodeList.Any())
                {
                    // If we're not inside a function parse, then we must catch the null argument case here - otherwise the expression is blank.
                    if (function == null)
                    {
                        // An empty level outside a function is an error, and the message tells
                        // unbalanced input apart. A lone '(' leaves the depth at 1 and gives
                        // 'Unmatched parenthesis'. '()' returns the depth to 0 and gives 'No
                        // expression'.
                        throw new ParseException(currentPosition, currentPosition + 1, (currentPosition == 0 || parenthesisCount == 0) ? "No expression" : "Unmatched parenthesis");
                    }

                    // Inside a function we simply allow this case - it will be caught somewhere else when note enough numbers are supplied.
                    return null;
                }

                MathNode resultNode = nodeList.First.Value;
                // After every pass, a valid expression leaves exactly one node, and it has a
                // value. Leftovers such as '1 2', or a single node without a value, give 'Bad
                // expression' spanning from the first node's end to the last node's start.
                if (nodeList.Count != 1 || !resultNode.HasValue)
                {
                    MathNode lastNode = nodeList.Last.Value;
                    throw new ParseException(resultNode.EndPos, lastNode.StartPos, "Bad expression");
                }
            }
            catch (ParseException)
            {
                // Dispose all nodes.
                foreach (var node in nodeList)
                {
                    // Only ParseException triggers this clean-up. The exception is rethrown
                    // unchanged, so each caller up the recursion disposes its own list too.
                    node.Dispose();
                }

                throw;
            }

            if (function == null)
            {
                // Return the node.
                return nodeList.First.Value;
            }
            else
            {
                // Assign the node.
                function.MathNodeList.Insert(0, nodeList.First.Value);
                // The argument goes to the front because deeper levels, which parse the later
                // arguments, finish first.
                return null;
            }
        }

        /// <summary>
        /// Adds a register name once, keeping first-seen order. A new name when seven are already
        /// held raises 'Too many registers'; repeating a known name never does.
        /// </summary>
        private void AddRegister(string register, int startPosition, int endPosition)
        {
            // Look in list of variables for this token.
            if (!m_registers.Contains(register))
            {
                // Add the register.
                if (m_registers.Count == s_maxRegisters)
                {
                    // Too many registers.
                    throw new ParseException(startPosition, endPosition, "Too many registers");
                }
                else
                {
                    m_registers.Add(register);
                }
            }
        }

        /// <summary>
        /// Handles 'constant(name)'. The name is the raw text between the parentheses, trimmed, so
        /// it may contain spaces or operator characters. Nested parentheses are counted, so
        /// 'constant(a(b))' yields 'a(b)'.
        /// </summary>
        private MathNode ParseConstant(TokenParser tokenParser, int currentPosition, int startPosition)
        {
            MathNode returnValue;

            string nextToken = string.Empty;
            if (tokenParser.NextToken(ref nextToken) && nextToken == "(")
            {
                int numBraces = 1;
                int startConstant = tokenParser.TokenOffset;
                int endConstant = startConstant;
                while (tokenParser.NextToken(ref nextToken))
                {
                    if (nextToken == ")")
                    {
                        --numBraces;
                        if (numBraces == 0)
                        {
                            break;
                        }
                    }
                    else if (nextToken == "(")
                    {
                        numBraces++;
                    }
                    // endConstant stops at the last token before the closing ')', because the loop
                    // breaks before updating it.
                    endConstant = tokenParser.TokenOffset;
                }
                string constant = tokenParser.InitialBuffer.Substring(startConstant, endConstant - startConstant);
                constant = constant.Trim();
                // The checks run in this order: empty name first, then a missing ')', then whether
                // the resolver knows the name.
                if (!String.IsNullOrEmpty(constant))
                {
                    if (numBraces == 0)
                    {
                        // Can we resolve the variable name to a node?
                        if (m_resolver.ResolveConstant(constant, out returnValue))
                        {
                            // Only StartPos is set here. ParseTokens sets EndPos when it appends
                            // the node.
                            returnValue.StartPos = startPosition;
                            // Add to list of constants if required.
                            if (!m_constants.Contains(constant))
                            {
                                m_constants.Add(constant);
                            }
                        }
                        else
                        {
                            string message = string.Format("Constant \"{0}\" is not defined", constant);
                            throw new ParseException(currentPosition + 2, tokenParser.TokenOffset, message);
                        }

                    }
                    else
                    {
                        throw new ParseException(endConstant, tokenParser.TokenOffset, "Expected )");
                    }
                }
                else
                {
                    throw new ParseException(startConstant, tokenParser.TokenOffset, "Constant name expected");
                }
            }
            else
            {
                throw new ParseException(currentPosition + 1, tokenParser.TokenOffset, "Expected (");
            }

            return returnValue;
        }

        /// <summary>
        /// Handles both '#name(inputs)' and 'lut(name, inputs)'. When name is null, the first
        /// operand becomes the table name, so 'lut(T, x, y)' gives table 'T' with inputs 'x' and
        /// 'y'. The resolver is asked for a table with that name and input count, and the LutNode
        /// is taken from the node it returns. Each input is then parsed as a full expression into
        /// that LutNode.
        /// </summary>
        private MathNode ParseLut(TokenParser tokenParser, int currentPosition, int startPosition, string name)
        {
            MathNode returnValue = null;
            string nextToken = string.Empty;
            if (tokenParser.NextToken(ref nextToken) && nextToken == "(")
            {
                List<string> lutArgs = new List<string>();
                List<int> lutStartPos = new List<int>();
                ParseOperands(tokenParser, lutArgs, lutStartPos);

                // determine lut name if not supplied
                if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(lutArgs.FirstOrDefault()))
                {
                    name = lutArgs[0];
                    lutArgs.RemoveAt(0);
                    lutStartPos.RemoveAt(0);
                }

                if (!string.IsNullOrEmpty(name))
                {
                    LutNode node = null;

                    MathNode eq;
                    // can we resolve the lut name
                    if (m_resolver.ResolveLookupTable(name, lutArgs.Count, out eq))
                    {
                        // The resolved node is walked and the last LutNode visited is kept. The
                        // delegate returns each node it is given.
                        eq.Traverse(delegate(MathNode traversedNode)
                        {
                            if (traversedNode is LutNode)
                            {
                                node = (LutNode)traversedNode;
                            }

                            return traversedNode;
                        });
                    }
                    // A resolver failure and a result without any LutNode are both reported as an
                    // undefined table.
                    if (node != null)
                    {
                        // Add to list of Lookup tables if required
                        LookupTableInfo info = new LookupTableInfo { Name = name, Dimensions = lutArgs.Count };
                        // The table is recorded here, before its input count is compared with the
                        // inputs given.
                        if (!m_lookupTables.Contains(info))
                        {
                            m_lookupTables.Add(info);
                        }
                        Lut table = node.Lut;

                        // The table's own index count must equal the number of inputs given. Too
                        // few and too many inputs produce different messages.
                        if (table.Indices.Count == lutArgs.Count)
                        {
                            node.StartPos = startPosition;

                            // Parse the operands
                            for (int i = 0; i < lutArgs.Count; i++)
                            {
                                List<MathNode> function = new List<MathNode>();
                                // Each input is parsed with its offset in the full text so errors
                                // point at the right place. When the count matches, an empty
                                // input, as in '#T(x,)', gives 'Table input expected'.
                                if (!String.IsNullOrEmpty(lutArgs[i]))
                                {
                                    // Lets leave the heavy lifting to the parent function
                                    MathNode fun = ParseString(lutArgs[i], lutStartPos[i]);
                                    // and add the resulting function node to the lookup node
                                    node.MathNodeList.Add(fun);
                                }
                                else
                                {
                                    throw new ParseException(lutStartPos[i], tokenParser.TokenOffset, "Table input expected");
                                }
                            }
                            node.OpCount = lutArgs.Count;
                            returnValue = node;
                        }
                        else
                        {
                            // If the resolver still returns a two-index table, one input gives
                            // 'Insufficient number of inputs' and three give 'The table supports
                            // only 2 inputs'.
                            if (lutArgs.Count < table.Indices.Count)
                            {
                                throw new ParseException(startPosition, tokenParser.TokenOffset, "Insufficient number of inputs");
                            }

                            string message = string.Format("The table supports only {0} inputs", table.Indices.Count);
                            throw new ParseException(startPosition, tokenParser.TokenOffset, message);
                        }
                    }
                    else
                    {
                        string message = string.Format("Lookup table \"{0}\" is not defined", name);
                        throw new ParseException(currentPosition + 2, tokenParser.TokenOffset, message);
                    }
                }
                else
                {
                    // Reached when no name could be found, as in 'lut()'.
                    throw new ParseException(lutStartPos[0], tokenParser.TokenOffset, "Lookup table name expected");
                }
            }
            else
            {
                throw new ParseException(currentPosition + 1, tokenParser.TokenOffset, "Expected (");
            }

            return returnValue;
        }

        /// <summary>
        /// Splits a parenthesised list, starting just after '(', at commas on the outer level and
        /// stops at the matching ')'. A one-token operand is stored as that token. A longer operand
        /// is the raw text from after its comma to the end of its last token, left-trimmed, so '(a,
        /// f(b,c), 2)' gives 'a', 'f(b,c)' and '2'. Start offsets are kept in step for error
        /// reporting. '()' gives no operands, and a missing ')' raises 'Expected )'.
        /// </summary>
        private void ParseOperands(TokenParser tokenParser, List<string> operands, List<int> operandStartPositions)
        {
            // numBraces starts at 1 for the '(' the caller already consumed. argNum indexes the
            // operand being filled.
            int numBraces = 1, argNum = 0;
            int startLutDimension = tokenParser.TokenOffset;
            operands.Add(string.Empty);
            operandStartPositions.Add(startLutDimension);

            int endLutArg = tokenParser.TokenOffset;

            string nextToken = string.Empty;
            while (tokenParser.NextToken(ref nextToken))
            {
                if (nextToken == ")")
                {
                    --numBraces;
                    if (numBraces == 0)
                    {
                        break;
                    }
                }
                else if (nextToken == "(")
                {
                    numBraces++;
                }

                // Only commas at depth one separate operands. Commas inside nested parentheses
                // stay in the operand text.
                if (numBraces == 1 && nextToken == ",")
                {
                    argNum++;
                    startLutDimension = tokenParser.TokenOffset;
                    operands.Add(string.Empty);
                    operandStartPositions.Add(startLutDimension);
                }
                else
                {
                    if (string.IsNullOrEmpty(operands[argNum]))
                    {
                        operands[argNum] = nextToken;
                    }
                    else
                    {
                        operands[argNum] = tokenParser.InitialBuffer.Substring(startLutDimension, tokenParser.TokenOffset - startLutDimension).TrimStart();
                    }
                    // endLutArg tracks the end of the last token that was not a separator, which
                    // is where a missing ')' is reported.
                    endLutArg = tokenParser.TokenOffset;
                }
            }

            // An empty list, '()', becomes zero operands rather than one empty one. The
            // start-position list keeps its first entry.
            if (argNum == 0 && string.IsNullOrEmpty(operands[0]))
            {
                operands.Clear();   // we didn't receive any arguments
            }

            if (numBraces != 0)
            {
                throw new ParseException(endLutArg, tokenParser.TokenOffset, "Expected )");
            }
        }

        private MathNode ParseRegister(TokenParser tokenParser, int startPosition, ref int parenthesisCount,
            LinkedList<MathNode> nodeList, bool isRegisterDeclaration = false)
        {
            MathNode current = null;

            string next = string.Empty;
            if (tokenParser.NextToken(ref next))
            {
                if (isRegisterDeclaration)
                {
                    // Validate the new register name
                    if (!s_registerNameRegex.Match(next).Success)
                    {
                        throw new ParseException(tokenParser.TokenOffset - next.Length, tokenParser.TokenOffset, string.Format("'{0}' is not a valid register name", next));
                    }

                    // Declaring the same name twice in one equation is an error. This includes a
                    // standard name that was already used earlier in the text.
                    if (m_registers.Contains(next))
                    {
                        throw new ParseException(tokenParser.TokenOffset - next.Length, tokenParser.TokenOffset, string.Format("Register '{0}' has already been declared", next));
                    }
                }
                else
                {
                    // Validate that the register is either known about, or is one of the standard registers
                    if (!m_registers.Contains(next) && !s_standardRegisters.Contains(next))
                    {
                        // The standard names a0 to a6 may be used without a declaration. Any other
                        // name must have been declared earlier in the text.
                        throw new ParseException(tokenParser.TokenOffset - next.Length, tokenParser.TokenOffset, string.Format("Register '{0}' has not been declared", next));
                    }
                }

                // Add the register
                AddRegister(next, startPosition, tokenParser.TokenOffset);
                var pos = tokenParser.TokenOffset;
                string value = string.Empty;
                // The next token is only peeked, so for a plain register read it is left for
                // ParseTokens.
                tokenParser.PeekToken(ref value);
                if (isRegisterDeclaration || value == "=")
                {
                    // A declaration must be followed directly by ';'. The offending token is
                    // consumed only so the error can be placed on it.
                    if (isRegisterDeclaration && value != ";")
                    {
                        tokenParser.NextToken(ref value);
                        throw new ParseException(tokenParser.TokenOffset - value.Length, tokenParser.TokenOffset,
                            "Registers must be declared without a value");
                    }

                    if (value == "=")
                    {
                        // Create value assignment node (always assigned in the 'put' style, because we only have 7 of them, meaning 'first reg maps to 0' for example.
                        var outputRegisterIndex = ((int)MathOperator.PopY) + (2 * m_registers.IndexOf(next));
                        // The assignment is an NaryNode with one argument whose operator is PopY
                        // plus twice the register's slot, so slot 2 gives PopY+4.
                        const int nArgs = 1; //x1
                        current = new NaryNode((MathOperator) outputRegisterIndex, nArgs) {StartPos = startPosition};
                        // Parse the value of the assignment, and stick it into the nary node
                        string dummy = string.Empty;
                        // Consumes the '=' that was only peeked.
                        tokenParser.NextToken(ref dummy); // parse the value
                        // The value is parsed as if it were the single argument of this node. The
                        // nested parse runs until ';', the end of the text or an unmatched ')',
                        // and inserts the collapsed value into the node.
                        ParseTokens(tokenParser, ref parenthesisCount, (NaryNode) current, true); // Note this is a 'fake' function parse
                        current.EndPos = tokenParser.TokenOffset - 1;
                        // The assignment is added directly to the caller's list. A Seq node is
                        // then returned for the caller to append after it, standing in for the ';'
                        // the nested parse consumed. '@r = 5; @r*2' thus becomes the assignment,
                        // Seq, then '@r*2'.
                        nodeList.AddLast(current);

                        // Create sequence node to actually return
                        current = new BinaryNode() {StartPos = tokenParser.TokenOffset -1, MathOperator = MathOperator.Seq};
                    }
                    else
                    {
                        // Consume the token
                        tokenParser.NextToken(ref value);
                    }
                }
                else
                {
                    // Create input value node
                    current = new RegisterNode()
                {
                    MathOperator = (MathOperator)(((int)MathOperator.PushY) + (2 * m_registers.IndexOf(next))),
                    StartPos = startPosition
                };
                }
            }
            else
            {
                // An '@' at the end of the text has no name to read.
                throw new ParseException(startPosition, tokenParser.TokenOffset, "Register name expected");
            }

            return current;
        }

        /// <summary>
        /// Handles 'poly(expr, c1, c2, ...)'. The first operand is parsed as a full expression and
        /// becomes the child. Every further operand must be a plain number and is kept in order as
        /// a coefficient, so 'poly(x, 1, 2.5)' stores 1 and 2.5 with child x.
        /// </summary>
        private MathNode ParsePolynomial(TokenParser tokenParser, int currentPosition, int startPosition)
        {
            MathNode returnValue = null;
            string nextToken = string.Empty;
            if (tokenParser.NextToken(ref nextToken) && nextToken == "(")
            {
                List<string> args = new List<string>();
                List<int> argStartPos = new List<int>();
                ParseOperands(tokenParser, args, argStartPos);
                // With no operands at all the first operand is null, so ParseString reports 'No
                // expression'.
                MathNode function = ParseString(args.FirstOrDefault(), argStartPos[0]);

                //Parse and add coefficients
                var coefficents = new List<double>();
                int coagrs= 1;
                foreach (var argument in args.Skip(1))
                {
                    double temp;
                    // Coefficients are parsed with double.TryParse under the current culture, not
                    // the invariant culture ParseTokens uses for literals. An expression such as
                    // '2*k' is rejected, while '-1' passes because its raw text is kept as one
                    // operand.
                    if (double.TryParse(argument, out temp))
                    {
                        coefficents.Add(temp);
                    }
                    else
                    {
                        // coagrs indexes the start position of the failing coefficient. Index 0
                        // belongs to the expression, so counting starts at 1.
                        throw new ParseException(argStartPos[coagrs], tokenParser.TokenOffset, "The coefficients for polynomials must be simple numbers");
                    }
                    coagrs++;
                }
                if(coefficents.Any())
                {
                    returnValue = new PolynomialNode { Coefficients = coefficents.ToArray(), Child = function, StartPos = startPosition, EndPos = tokenParser.TokenOffset + 1 };
                }
                else
                {
                    // 'poly(x)' has no coefficients and is rejected.
                    throw new ParseException(startPosition, tokenParser.TokenOffset + 1, "Polynomials must define at least one coefficient");
                }

            }
            else
            {
                throw new ParseException(currentPosition + 1, tokenParser.TokenOffset, "Expected (");
            }

            return returnValue;
        }
       
        /// <summary>
        /// Builds a 32-bit colour from 'argb(a, r, g, b)' or 'rgb(r, g, b)'. Each channel is parsed
        /// as an expression, cast to an unsigned byte and shifted into place, and the four parts
        /// are or-ed together. For rgb, a constant 0xFF000000 supplies full alpha, so both forms
        /// end with exactly four parts.
        /// </summary>
        private MathNode ParseColor(TokenParser tokenParser, int currentPosition, int startPosition, bool isArgb)
        {
            MathNode returnValue = null;
            string nextToken = string.Empty;
            if (tokenParser.NextToken(ref nextToken) && nextToken == "(")
            {
                List<string> args = new List<string>(); 
                List<int> argStartPos = new List<int>();
                ParseOperands(tokenParser, args, argStartPos);

                // The argument count is checked before any argument is parsed.
                if ((isArgb && (args.Count == 4)) || (!isArgb && (args.Count == 3)))
                {
                    int shift = 24;
                    var resultNodes = new List<MathNode>();

                    // Picking the topmost part is fairly challenging, so we start at the bottom and work our way up.
                    if (!isArgb)
                    {
                        // Make a node that's just an alpha channel, which is just R+G+B
                        resultNodes.Add(new ConstNode(255U << shift));
                        // With alpha already filled in, the rgb form starts red at bit 16.
                        shift -= 8;
                    }

                    for (int i = 0; i < args.Count; i++)
                    {
                        // Channel shifts run 24, 16, 8 and 0 for argb, and 16, 8 and 0 for rgb.
                        // The last channel is only cast, not shifted.
                        MathNode n = ParseString(args[i], argStartPos[i]);
                        var naryN = new NaryNode(MathOperator.CastU8, 1);
                        naryN.MathNodeList.Add(n);

                        var op = shift > 0 ? (MathNode)new BinaryNode(naryN, new ConstNode(shift), MathOperator.Shl) : naryN;
                        op = op.Optimise();
                        // Parts that optimise to constants go to the end and the others to the
                        // front, so non-constant parts come first in the or-chain built below.
                        if (op is ConstNode)
                        {
                            resultNodes.Add(op);
                        }
                        else
                        {
                            resultNodes.Insert(0, op);
                        }
                        shift -= 8;
                    }

                    // The result is p0 | (p1 | (p2 | p3)). If every channel of rgb(255, 0, 0)
                    // optimises to a constant, the parts are the alpha constant followed by the
                    // red, green and blue terms.
                    returnValue = new BinaryNode(
                        resultNodes[0],
                        new BinaryNode(
                            resultNodes[1],
                            new BinaryNode(
                                resultNodes[2], 
                                resultNodes[3], 
                                MathOperator.Aor), 
                            MathOperator.Aor), 
                        MathOperator.Aor);
                }
                else
                {
                    // The message names the form used and the count received.
                    throw new ParseException(startPosition, tokenParser.TokenOffset + 1,
                        isArgb ? String.Format("Function 'argb' does not take {0} parameters (4 expected)", args.Count) : String.Format("Function 'rgb' does not take {0} parameters (3 expected)", args.Count));
                }
            }
            else
            {
                throw new ParseException(currentPosition + 1, tokenParser.TokenOffset, "Expected (");
            }

            return returnValue;
        }
        
        /// <summary>
        /// Handles 'color(Name)'. Its one operand names a System.Drawing known colour, whose ARGB
        /// value is stored in a constant node.
        /// </summary>
        private MathNode ParseNamedColor(TokenParser tokenParser, int currentPosition, int startPosition)
        {
            MathNode returnValue = null;
            string nextToken = string.Empty;
            if (tokenParser.NextToken(ref nextToken) && nextToken == "(")
            {
                List<string> args = new List<string>();
                List<int> argStartPos = new List<int>();
                ParseOperands(tokenParser, args, argStartPos);

                if (args.Count == 1)
                {
                    string arg = args[0];

                    // Color.FromName does not fail on unknown names; it returns a colour whose
                    // ARGB is 0, which the check below rejects. 'Red' gives 0xFFFF0000, and
                    // 'Transparent', whose ARGB is 0x00FFFFFF, is still accepted.
                    Color c = Color.FromName(arg);

                    int argb = c.ToArgb();
                    if (argb != 0)
                    {
                        // The signed ARGB value is reinterpreted as unsigned, so colours with full
                        // alpha become values at or above 0x80000000 rather than negative numbers.
                        returnValue = new ConstNode((uint) argb);
                    }
                    else
                    {
                        throw new ParseException(argStartPos[0], argStartPos[0] + arg.Length, "Unrecognized color \"" + arg + "\"");
                    }
                }
                else
                {
                    throw new ParseException(startPosition, tokenParser.TokenOffset + 1, String.Format("Function 'color' does not take {0} parameters (1 expected)", args.Count));
                }
            }
            else
            {
                throw new ParseException(currentPosition + 1, tokenParser.TokenOffset, "Expected (");
            }

            return returnValue;
        }

        [Conditional("DEBUGMESSAGES")]
        void ListDebug(string context, LinkedList<MathNode> nodeList, TokenParser tokenParser)
        {
            int i = 0;
            for (var node = nodeList.First; node != null; node = node.Next)
            {
            }
        }

        [Conditional("DEBUGMESSAGES")]
        void NodeDebug(MathNode node, int index, TokenParser tokenParser, int level)
        {
            if (node != null)
            {
                string info = string.Format("Node {0} {1} start {2} end {3} {4} ({5})", index, node.ToString(), node.StartPos, node.EndPos, node.MathOperator, tokenParser.InitialBuffer.Substring(node.StartPos, node.EndPos - node.StartPos));
                info = info.PadLeft(info.Length + level, '\t');

                BinaryNode b = node as BinaryNode;
            }
        }

        // Clear equation-related members of this instance.
        private void ClearResults()
        {

            // Called when the equation changes and at the start of each Parse. Clearing the lists
            // in place also empties any read-only collection obtained earlier from the public
            // properties.
            Result = null;
            m_variables.Clear();
            m_registers.Clear();
            m_channels.Clear();
            m_constants.Clear();
            m_lookupTables.Clear();
        }
    }
}
