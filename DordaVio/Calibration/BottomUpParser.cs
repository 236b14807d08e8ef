using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;

namespace DordaVio.Calibration
{
    /// <summary>
    /// Parser for mathematical expressions.  Supports the four basic operators
    /// with their proper precedence, and the usual functions from math.h.  Rather
    /// than evaluating the expression directly, it will construct a binary tree
    /// representation referred to as an 'abstract syntax tree'.  The resulting tree
    /// can be evaluated over and over, which is an advantage if the expression
    /// will be evaluated many times.  It also may be more efficient at evaluation,
    /// depeding on the structure of the expression.
    /// 
    /// Added support for lookup tables June 18,2015
    /// LookupTables are stored in DordaVio.Lut 1-D or 2-D tables containing double values
    /// The table lookup supports 1 or two inputs to select the value from the output table
    /// Multidimensional tables can be handled as a inputs, so one or more outputs can be
    /// returned from a single set of inputs
    /// </summary>

    [Obsolete("This class is now obselete.  Use DordaVio.Calibration.EquationParser.", false)]
    public class BottomUpParser
    {
        struct OperatorDefinition
        {
            public string Token;
            public MathOperatorType MathOperatorType;
            public MathOperator MathOperator;
            public int Args;

            public OperatorDefinition(string token, MathOperatorType mathOperatorType, MathOperator mathOperator, int args)
            {
                Token = token;
                MathOperatorType = mathOperatorType;
                MathOperator = mathOperator;
                Args = args;
            }
        }
        /// <summary>
        /// The lookup table used for exponentiation
        /// </summary>
        static Lut s_pow2 = null;
        /// <summary>
        /// The lookup table used for binade exponentiation
        /// </summary>
        static Lut s_rates = null;

        /// <summary>
        /// Initializes the internal lookup tables
        /// </summary>
        public static void Init()
        {
            // Built only once. Init can be called repeatedly, and after UnInit it rebuilds the
            // table. The result is an 8-site table of powers of two: index n maps to 2^n, so index
            // 3 gives 8 and index 7 gives 128.
            if (s_pow2 == null)
            {
                s_pow2 = new Lut();
                s_pow2.Values = new double[8];
                LutIndex indx = new LutIndex();
                indx.Sites = 8;
                // Interpolate lets a fractional input fall between sites, for example 2.5 lies
                // between 4 and 8.
                indx.InterpolationType = InterpolationType.Interpolate;
                indx.Values = new double[8];
                double powVal = 1.0;
                for (int step = 0; step < 8; step++)
                {
                    indx.Values[step] = (double)step;
                    s_pow2.Values[step] = powVal;
                    powVal *= 2.0;
                }
                // This is the only index, so the table takes one input.
                s_pow2.Indices.Insert(0, indx);
                s_pow2.CalcArraySize();
            }
            // This is a 24 x 24 table. The first input is the power of five and the second input
            // is the power of two.
            if (s_rates == null)
            {
                s_rates = new Lut();
                s_rates.Values = new double[24 * 24];
                LutIndex indx1 = new LutIndex();
                indx1.Sites = 24;
                indx1.InterpolationType = InterpolationType.Interpolate;
                indx1.Values = new double[24];
                LutIndex indx2 = new LutIndex();
                indx2.Sites = 24;
                indx2.InterpolationType = InterpolationType.Interpolate;
                indx2.Values = new double[24];
                for (int step1 = 0; step1 < 24; step1++)
                {
                    indx1.Values[step1] = (double)step1;
                    indx2.Values[step1] = (double)step1;
                    for (int step2 = 0; step2 < 24; step2++)
                        s_rates.Values[step1 * 24 + step2] = Math.Pow(2.0, (double)step2) * Math.Pow(5.0, (double)step1);
                }
                // Both indices are inserted at position 0, so the one inserted last comes first.
                // indx1 (the powers of five) ends up as the first index and matches the row-major
                // layout above.
                s_rates.Indices.Insert(0, indx2);
                s_rates.Indices.Insert(0, indx1);
                s_rates.CalcArraySize();
            }
        }
        /// <summary>
        /// Call before exit to unload the lookup table(s)
        /// </summary>
        public static void UnInit()
        {
            // Each table is disposed and then nulled, so a later Init builds a fresh one instead
            // of reusing a disposed table.
            if (s_pow2 != null)
            {
                s_pow2.Dispose();
                s_pow2 = null;
            }
            if (s_rates != null)
            {
                s_rates.Dispose();
                s_rates = null;
            }
        }

        /// <summary>
        /// Maps each recognized operator token to its definition.
        /// </summary>
        static Dictionary<string, OperatorDefinition> OpList
        {
            get
            {
                // The map is built lazily on first use. If two definitions share a token, the
                // later entry in s_recognizedOperators wins.
                if (s_opList == null)
                {
                    s_opList = new Dictionary<string, OperatorDefinition>(s_recognizedOperators.Length);
                    foreach (OperatorDefinition op in s_recognizedOperators)
                    {
                        s_opList[op.Token] = op;
                    }
                }
                return s_opList;
            }
        }
        static Dictionary<string, OperatorDefinition> s_opList = null;
        static TokenHelper s_tokenHelper = null;
        static TokenHelper TokenHelper
        {
            get
            {
                if (s_tokenHelper == null)
                {
                    // Spaces, tabs and line breaks separate tokens and are never returned as
                    // tokens themselves.
                    s_tokenHelper = new TokenHelper(s_tokenList, " \t\r\n");
                }
                return s_tokenHelper;
            }
        }
        /// <summary>
        /// List of tokens to which we are limiting the available syntax.
        /// </summary>
        /// <remarks>
        /// These should allow parentheses, arithmetic, like, dislike, bitwise, and logical
        /// operators.  Like operators have same precedence rules, logical operators
        /// should be boolean valued in the resulting tree.
        /// 
        /// </remarks>
        private static readonly string[] s_tokenList =
        {
              "*",   "+",   "-",  "~",  "!",   "/",   "%",   "<<",  ">>",
              "<",   ">",   "<=",  ">=",  "==",  "!=",
              "&",   "^",   "|", "&&", "||",  "^^",
              "(", ")", ",", ";", "[", "]"
        };
        /// <summary>
        /// These are compared case-insensitively by IsRegister. The array position is the register
        /// number used to compute the operator.
        /// </summary>
        private static readonly string[] s_registerTokens = { "@a0", "@a1", "@a2", "@a3", "@a4", "@a5", "@a6" };
        /// <summary>
        /// Defines the list of recognized operators and functions.
        /// </summary>
        private static readonly OperatorDefinition[] s_recognizedOperators =
        {
              new OperatorDefinition("rand",     MathOperatorType.Multi,  MathOperator.Rand,       0),
              new OperatorDefinition("+",     MathOperatorType.Binary, MathOperator.Plus,       0),
              new OperatorDefinition("-",     MathOperatorType.Binary, MathOperator.Minus,      0),
              new OperatorDefinition("*",     MathOperatorType.Binary, MathOperator.Mult,       0),
              new OperatorDefinition("/",     MathOperatorType.Binary, MathOperator.Div,        0),
              new OperatorDefinition("acos",  MathOperatorType.Multi,  MathOperator.Acos,       1),
              new OperatorDefinition("asin",  MathOperatorType.Multi,  MathOperator.Asin,       1),
              new OperatorDefinition("atan",  MathOperatorType.Multi,  MathOperator.Atan,       1),
              new OperatorDefinition("atan2", MathOperatorType.Multi,  MathOperator.Atan2,      2),
              new OperatorDefinition("cos",   MathOperatorType.Multi,  MathOperator.Cos,        1),
              new OperatorDefinition("sin",   MathOperatorType.Multi,  MathOperator.Sin,        1),
              new OperatorDefinition("tan",   MathOperatorType.Multi,  MathOperator.Tan,        1),
              new OperatorDefinition("cosh",  MathOperatorType.Multi,  MathOperator.Cosh,       1),
              new OperatorDefinition("sinh",  MathOperatorType.Multi,  MathOperator.Sinh,       1),
              new OperatorDefinition("tanh",  MathOperatorType.Multi,  MathOperator.Tanh,       1),
              new OperatorDefinition("exp",   MathOperatorType.Multi,  MathOperator.Exp,        1),
              new OperatorDefinition("hypot", MathOperatorType.Multi,  MathOperator.Hypot,      2),
              new OperatorDefinition("log",   MathOperatorType.Multi,  MathOperator.Log,        1),
              new OperatorDefinition("log10", MathOperatorType.Multi,  MathOperator.Log10,      1),
              new OperatorDefinition("pow",   MathOperatorType.Multi,  MathOperator.Pow,        2),
              new OperatorDefinition("sqrt",  MathOperatorType.Multi,  MathOperator.Sqrt,       1),
              new OperatorDefinition("ceil",  MathOperatorType.Multi,  MathOperator.Ceil,       1),
              new OperatorDefinition("floor", MathOperatorType.Multi,  MathOperator.Floor,      1),
              new OperatorDefinition("fabs",  MathOperatorType.Multi,  MathOperator.Fabs,       1),
              new OperatorDefinition("fmod",  MathOperatorType.Multi,  MathOperator.Fmod,       2),
              new OperatorDefinition("min",   MathOperatorType.Multi,  MathOperator.Min,        2),
              new OperatorDefinition("max",   MathOperatorType.Multi,  MathOperator.Max,        2),

              // Relational and comparison operators
              new OperatorDefinition(">",     MathOperatorType.Binary, MathOperator.Gt,         0),
              new OperatorDefinition(">=",    MathOperatorType.Binary, MathOperator.Ge,         0),
              new OperatorDefinition("==",    MathOperatorType.Binary, MathOperator.Eq,         0),
              new OperatorDefinition("!=",    MathOperatorType.Binary, MathOperator.Ne,         0),
              new OperatorDefinition("<=",    MathOperatorType.Binary, MathOperator.Le,         0),
              new OperatorDefinition("<",     MathOperatorType.Binary, MathOperator.Lt,         0),

              // Bitwise operators
              new OperatorDefinition("&",     MathOperatorType.Binary, MathOperator.Aand,       0),
              new OperatorDefinition("|",     MathOperatorType.Binary, MathOperator.Aor,        0),
              new OperatorDefinition("^",     MathOperatorType.Binary, MathOperator.Axor,       0),
              new OperatorDefinition("~",     MathOperatorType.Unary,  MathOperator.Anot,       0),

              // Bitwise shift
              new OperatorDefinition("<<",    MathOperatorType.Binary, MathOperator.Shl,        0),
              new OperatorDefinition(">>",    MathOperatorType.Binary, MathOperator.Ashr,       0),
              new OperatorDefinition("shr",   MathOperatorType.Multi,  MathOperator.Shr,        2),

              // Logical operators
              new OperatorDefinition("&&",    MathOperatorType.Binary, MathOperator.Land,        0),
              new OperatorDefinition("||",    MathOperatorType.Binary, MathOperator.Lor,         0),
              new OperatorDefinition("^^",    MathOperatorType.Binary, MathOperator.Lxor,        0),
              new OperatorDefinition("!",     MathOperatorType.Unary,  MathOperator.Lnot,        0),

              // Ternary operator  
              new OperatorDefinition("choose",MathOperatorType.Multi,  MathOperator.If,          3),

              // Typecast operators
              new OperatorDefinition("s8",    MathOperatorType.Multi,  MathOperator.CastS8,     1),
              new OperatorDefinition("u8",    MathOperatorType.Multi,  MathOperator.CastU8,     1),
              new OperatorDefinition("s16",   MathOperatorType.Multi,  MathOperator.CastS16,    1),
              new OperatorDefinition("u16",   MathOperatorType.Multi,  MathOperator.CastU16,    1),
              new OperatorDefinition("s32",   MathOperatorType.Multi,  MathOperator.CastS32,    1),
              new OperatorDefinition("u32",   MathOperatorType.Multi,  MathOperator.CastU32,    1),

              // Sequence operator

              new OperatorDefinition(";",     MathOperatorType.Binary,  MathOperator.Seq,       0),
              
              // Some special operators for expr evaluation on ASIC
              new OperatorDefinition("a0",    MathOperatorType.Multi,  MathOperator.PopY,       1),
              new OperatorDefinition("a1",    MathOperatorType.Multi,  MathOperator.PopA1,      1),
              new OperatorDefinition("a2",    MathOperatorType.Multi,  MathOperator.PopA2,      1),
              new OperatorDefinition("a3",    MathOperatorType.Multi,  MathOperator.PopA3,      1),
              new OperatorDefinition("a4",    MathOperatorType.Multi,  MathOperator.PopA4,      1),
              new OperatorDefinition("a5",    MathOperatorType.Multi,  MathOperator.PopA5,      1),
              new OperatorDefinition("a6",    MathOperatorType.Multi,  MathOperator.PopA6,      1),
        };

        public BottomUpParser()
        {
        }

        /// <summary>
        /// Parse a text string into an abstract syntax tree.
        /// 
        /// Variables in the expression are set through the delegate lut function
        /// </summary>
        public static MathNode ParseString(string equation, LookupItemDelegate<object> channelLookup, LookupItemDelegate<Lut> lutLookup, LookupItemDelegate<double> constantLookup)
        {
            return ParseString(equation, channelLookup, lutLookup, constantLookup, TokenHelper);
        }

        /// <summary>
        /// Parse a text string into an abstract syntax tree using the given
        /// token helper.
        /// </summary>
        private static MathNode ParseString(string equation, LookupItemDelegate<object> channelLookup, LookupItemDelegate<Lut> lutLookup, LookupItemDelegate<double> constantLookup, TokenHelper tokenHelper)
        {
            MathNode ret = null;
            // The shared helper keeps the current input and position, so only one parse may use it
            // at a time. Nested parses of lut inputs use their own helper for this reason.
            tokenHelper.Lock();   //Lock Out other threads
            tokenHelper.SetString(ref equation);
            tokenHelper.ChannelLookup = channelLookup;
            tokenHelper.LutLookup = lutLookup;
            tokenHelper.ConstantLookup = constantLookup;
            // The finally block always clears the lookups and releases the lock, even when a
            // ParseException escapes. Without it, delegates would stay attached to the shared
            // helper and other threads would block.
            try
            {
                int parenthesisCount = 0;
                // The count starts at zero. A closing parenthesis that drives it below zero is
                // reported as an unmatched ')'.
                ret = ParseTokens(ref tokenHelper, ref parenthesisCount, null);
            }
            finally
            {
                tokenHelper.ChannelLookup = null;
                tokenHelper.LutLookup = null;
                tokenHelper.ConstantLookup = null;
                tokenHelper.Unlock();
            }
            return ret;
        }

        /// <summary>
        /// Coalesce the parse tree for the constant unary operators, since these
        /// operators should be collapsed before the binary operators operator on
        /// them.
        /// 
        /// This is one of the drawbacks of the LR(0), LR(1) approach - it doesn't
        /// handle exclusion well.  An LALR(1) approach might handle that more
        /// gracefully.  Like an actual LALR parser, we could have attempted to
        /// "compile" this grammar definition into a set of states, and then parsed
        /// by traveling through the states, however the ad-hoc approach seems to be
        /// quick enough for this application.  Not sure how we would handle
        /// functions with parameters using an LALR type grammar anyway.
        /// </summary>
        private static void CollapseUnary(ref LinkedList<MathNode> nodeList)
        {
            // The list is walked from last to first so that stacked prefix operators collapse from
            // the innermost outward. For example, in "- ! x" the "!" binds x first, and then the
            // minus takes the result.
            for (LinkedListNode<MathNode> node = nodeList.Last; node != null; node = node.Previous)
            {
                MathNode mathNode = node.Value;
                if (!mathNode.HasValue)
                {
                    switch (mathNode.MathOperator)
                    {
                        case MathOperator.Minus: //Keyword vs. Token issue
                            {
                                //we could either have a true unary minus (a terminal symbol) 
                                //or the binary minus operator, find if this is the case
                                //we cannot change the definition as a unary minus would then
                                //be supported as takes 1 random op
                                LinkedListNode<MathNode> prev = node.Previous;
                                // A minus is unary when it begins the list or follows a node that
                                // has no value yet, meaning an uncollapsed operator. In "a - b" it
                                // stays binary; in "a * - b" and "- b" it becomes negation.
                                if (prev == null || !prev.Value.HasValue)
                                {
                                    UnaryNode unaryNode = new UnaryNode();
                                    unaryNode.MathOperator = MathOperator.Neg;
                                    unaryNode.StartPos = mathNode.StartPos;
                                    unaryNode.EndPos = mathNode.EndPos;
                                    // The binary-minus node is disposed and replaced in place, so
                                    // the list position and the source span carry over to the Neg
                                    // node.
                                    mathNode.Dispose();
                                    node.Value = unaryNode;
                                    unaryNode.CollapseNode(ref nodeList, node);
                                }
                            }
                            break;
                        case MathOperator.Lnot:
                        case MathOperator.Anot:
                            {
                                mathNode.CollapseNode(ref nodeList, node);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Find the operators in the specified dictionary, and collapse these
        /// nodes into a single node.
        /// </summary>
        private static void Collapse(ref LinkedList<MathNode> nodeList, Dictionary<MathOperator, int> operators)
        {
            // Each precedence level is one pass over the list from first to last. Operators at the
            // same level, such as * and /, are handled in the order they appear.
            for (LinkedListNode<MathNode> node = nodeList.First; node != null; node = node.Next)
            {
                MathNode mathNode = node.Value;
                // Parse the binary operators into the existing terminal symbols.
                if (!mathNode.HasValue && operators.ContainsKey(mathNode.MathOperator))
                {
                    // Only nodes that have no value are operators still waiting for operands.
                    // Nodes already collapsed have a value and are skipped.
                    mathNode.CollapseNode(ref nodeList, node);
                }
            }
        }

        /// <summary>
        /// Collapse multiplications and divisions into a single node.
        /// </summary>
        private static void CollapseMults(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Mult] = 0;
            operators[MathOperator.Div] = 0;
            Collapse(ref nodeList, operators);
        }

        /// <summary>
        /// Collapse additions and subtractions into a single node.
        /// </summary>
        private static void CollapseAdds(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Plus] = 0;
            operators[MathOperator.Minus] = 0;
            Collapse(ref nodeList, operators);
        }

        /// <summary>
        /// Collapse bitwise shift operators into a single node.
        /// </summary>
        private static void CollapseShifts(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Shl] = 0;
            operators[MathOperator.Ashr] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse comparison operators into a single node.
        /// </summary>
        private static void CollapseComparisons(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Gt] = 0;
            operators[MathOperator.Ge] = 0;
            operators[MathOperator.Lt] = 0;
            operators[MathOperator.Le] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse equality operators into a single node.
        /// </summary>
        private static void CollapseEquality(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Eq] = 0;
            operators[MathOperator.Ne] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse bitwise and operator into a single node.
        /// </summary>
        private static void CollapseBand(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Aand] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse bitwise exclusive or operator into a single node.
        /// </summary>
        private static void CollapseBxor(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Axor] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse bitwise inclusive or operator into a single node.
        /// </summary>
        private static void CollapseBor(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Aor] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse logical and operator into a single node.
        /// </summary>
        private static void CollapseBland(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Land] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse logical exclusive or operator into a single node.
        /// </summary>
        private static void CollapseBlxor(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Lxor] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse logical operator into a single node.
        /// </summary>
        private static void CollapseBlor(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Lor] = 0;
            Collapse(ref nodeList, operators);
        }
        /// <summary>
        /// Collapse sequence operator into a single node.
        /// </summary>
        private static void CollapseSequence(ref LinkedList<MathNode> nodeList)
        {
            // Dictionary is so you can pass more than one operator.
            Dictionary<MathOperator, int> operators = new Dictionary<MathOperator, int>();
            operators[MathOperator.Seq] = 0;
            Collapse(ref nodeList, operators);
        }

        /// <summary>
        /// Given a string, return true if it is one of our data registers,
        /// false if not.
        /// 
        /// X1 - 0  Register
        /// X2 - 1  Register
        /// X3 - 2  Register
        /// X4 - 3  Register
        /// X5 - 4  Register
        /// X6 - 5  Register
        /// X7 - 6  Register
        /// 
        /// </summary>
        private static bool IsRegister(ref MathNode node, ref string token)
        {
            bool found = false;
            // Only tokens that start with '@' are tried.
            if (token.Length > 0 && token[0] == '@')  //it is a register begin
            {
                for (int i = 0; i < 7; i++)
                {
                    if (string.Compare(token, s_registerTokens[i], true) == 0)
                    {
                        RegisterNode nd = new RegisterNode();
                        // Register operators are spaced two apart in MathOperator, starting at
                        // PushY. For example, "@a0" gives PushY and "@a3" gives PushA3.
                        nd.MathOperator = MathOperator.PushY + 2 * i;
                        node = nd;
                        found = true;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Given a string, see if it is one of our TLU tables
        /// </summary>
        private static bool IsLut(ref TokenHelper tokstrm, ref MathNode node, string token)
        {
            bool isLut = false;
            Lut lut;
            // Without a lut delegate, nothing is ever treated as a table.
            if (tokstrm.LutLookup != null && tokstrm.LutLookup.Invoke(token, out lut))
            {
                LutNode lnd = new LutNode();
                lnd.MathOperator = MathOperator.Lut;
                lnd.Lut = lut;
                lnd.Name = token;
                node = lnd;
                isLut = true;
            }
            return isLut;
        }

        /// <summary>
        /// Given a string, see if it is one of our channels
        /// </summary> 
        private static bool IsChannel(ref TokenHelper tokstrm, ref MathNode node, ref string token)
        {
            bool found = false;
            object channel;
            // The looked-up channel object is not stored. The node keeps only the name, so the
            // channel is resolved again by name later.
            if (tokstrm.ChannelLookup != null && tokstrm.ChannelLookup.Invoke(token, out channel))
            {
                ChannelNode cnode = new ChannelNode();
                cnode.Name = token;
                node = cnode;
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Parse a vector of infix tokens into a postfix tree.  Operator
        /// precedence left to right.
        /// </summary>
        private static MathNode ParseTokens(ref TokenHelper tokstrm, ref int parenthesisCount, NaryNode function)
        {
            // Tokens at this parenthesis level are first gathered as a flat list of nodes. The
            // collapse passes below then fold that list into one tree.
            LinkedList<MathNode> nodeList = new LinkedList<MathNode>();
            // Turn the vector into a list of nodes by finding each terminal symbol and
            // its starting and ending pos
            try
            {
                string token = "";
                MathNode node = null;
                // oldOffset is the buffer offset at the end of the previous token. Several error
                // spans start from it.
                int oldOffset = tokstrm.TokenOffset;
                while (tokstrm.NextToken(ref token))
            {
                    // The helper's offset points just past the token that was read, so subtracting
                    // the token's length gives where the token starts.
                    int tokenStart = tokstrm.TokenOffset - token.Length;
                // Brackets let a channel name contain spaces, operators or operator words. The
                // text between the brackets becomes the name directly, without the channel lookup.
                if (token == "[")     //Bracket for Channel Names like [channelName]
                    {
                        bool foundClose = false;
                        int lastPos = oldOffset;
                        string chanNameStr = "";
                        string closeToken = "";
                        while (tokstrm.NextToken(ref closeToken))
                        {
                            if (closeToken == "]")
                            {
                                foundClose = true;
                                break;
                            }
                            else
                            {
                                lastPos = tokstrm.TokenOffset;
                            // The name is cut from the original buffer, not rebuilt from tokens,
                            // so the spacing inside the brackets is kept as written. For "[a b]"
                            // the name is "a b".
                            chanNameStr = tokstrm.InitialBuffer.Substring(tokenStart + 1, lastPos - (tokenStart + 1));
                            }
                        }
                        // "[]" or "[" followed by nothing gives an empty name and reports a
                        // missing channel name. That check comes before the check for a missing
                        // ']'.
                        if (chanNameStr.Length != 0)
                        {
                        if (foundClose)
                        {
                            ChannelNode nd = new ChannelNode();
                            nd.StartPos = oldOffset;
                            nd.EndPos = tokstrm.TokenOffset;
                            nd.Name = chanNameStr;
                            node = nd;
                            }
                            else
                            {
                                throw new ParseException(lastPos, tokstrm.TokenOffset, "Expected ]");
                            }
                        }
                        else
                        {
                            throw new ParseException(oldOffset + 1, tokstrm.TokenOffset, "Expected channel name");
                        }
                    }
                    else if (token == "]") //May not be valid mathematical term
                    {
                        throw new ParseException(oldOffset, tokstrm.TokenOffset, "Invalid expression term ']'");
                    }
                else if (token == "(")	//Parenthesis
                    {
                    // depth is the count before this '(' is added. The closing ')' in the
                    // recursive call decrements the count back, so the two must match after the
                    // call returns.
                    int depth = parenthesisCount++;
                        var node2 = nodeList.Last;
                        MathNode prevNode = node2 != null ? node2.Value : null;
                        // Only a preceding function or table node makes this parenthesis an
                        // argument list. After any other node, or at the start, the parentheses
                        // only group an expression.
                        if (prevNode != null && !(prevNode is NaryNode) && !(prevNode is LutNode))
                            prevNode = null;
                        // When a function is passed, the call stores the arguments in that
                        // function node and returns null. In that case nothing new is appended
                        // here, and the function node already in the list carries the arguments.
                        node = ParseTokens(ref tokstrm, ref parenthesisCount, prevNode as NaryNode);
                        if (parenthesisCount != depth)
                        {
                            throw new ParseException(tokstrm.TokenOffset, tokstrm.TokenOffset, "Expected )");
                        }
                        if (prevNode != null)
                        {
                            NaryNode nd2 = prevNode as NaryNode;
                            // The number of parsed arguments must equal the function's fixed
                            // argument count. For example, "pow(2)" is rejected because pow takes
                            // 2.
                            if (nd2.OpCount != nd2.MathNodeList.Count)
                            {
                                throw new ParseException(nd2.StartPos, tokstrm.TokenOffset, string.Format("Function '{0}' does not take '{1}' parameters ('{2}' expected)", nd2.MathOperator, nd2.MathNodeList.Count, nd2.OpCount));
                            }
                            nd2.EndPos = tokstrm.TokenOffset;
                            }
                        }
                else if (token == "," && function != null)
                        {
                    // Each comma starts a deeper call for the next argument, and that call adds
                    // its argument to the function before this level adds its own. For example, in
                    // "f(a,b)" the deeper call inserts b at position 0, then this level inserts a
                    // at position 0, giving [a, b].
                    int argCount = function.MathNodeList.Count;
                            node = ParseTokens(ref tokstrm, ref parenthesisCount, function);
                    int argCount2 = function.MathNodeList.Count;
                    // If the deeper call added nothing, the comma was followed by an empty
                    // argument, as in "f(a,)".
                    if (argCount != argCount2)
                    {
                        // The deeper call has already consumed the closing ')' and lowered the
                        // count, so this level stops without reading further.
                        break; //still in the arguments, not the end paren
                    }
                    throw new ParseException(tokenStart, tokstrm.TokenOffset, "Null arguement");
                        }
                else if (token == ")")
                        {
                            parenthesisCount--;
                            if (parenthesisCount >= 0)
                            {
                        // The ')' closing this level ends the recursion. The caller checks the
                        // count against its saved depth.
                        break;	//it's done with recursion
                        }
                        // parenthesisCount <  0
                        throw new ParseException(tokenStart, tokstrm.TokenOffset, "Invalid expression term ')'");
                        }
                    else
                    {
                        // Keywords and operator names are matched in lower case, so "SIN" and
                        // "Sin" both mean sin. Entries in the operator table must therefore be
                        // lower case.
                        string tok0 = token.ToLower();
                    // The keyword syntax is lut(table, input1, input2). The table name comes
                    // first, followed by one input for each table index.
                    if (tok0 == "lut")
                    {
                        string tTok = string.Empty;
                        if (tokstrm.NextToken(ref tTok) && tTok == "(")
                        {
                            bool foundCloseParen = false;
                            List<string> tokStrList = new List<string>();
                            List<int> tokStrPos = new List<int>();
                            int lastPos = oldOffset;
                            // Slot 0 collects the table name. Each comma opens a new slot and
                            // records where it begins, for error positions.
                            tokStrList.Add(string.Empty);
                            tokStrPos.Add(oldOffset);
                            int tokStrIndex = 0;
                            while (tokstrm.NextToken(ref tTok))
                            {
                                // The first ')' ends the list.
                                if (tTok == ")")
                                {
                                    foundCloseParen = true;
                                    break;
                                }
                                else if (tTok == ",")
                            {
                                    tokStrIndex++;
                                        tokStrList.Add(string.Empty);
                                        tokStrPos.Add(tokstrm.TokenOffset);
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(tokStrList[tokStrIndex]))
                                    {
                                        tokStrList[tokStrIndex] = tTok;
                                    }
                                    else
                                    {
                                        // The tokens of one input are rejoined with single spaces
                                        // and parsed again later. For example, "a+b" becomes "a +
                                        // b", which tokenizes the same way.
                                        tokStrList[tokStrIndex] = string.Format("{0} {1}", tokStrList[tokStrIndex], tTok);
                                    }
                                    lastPos = tokstrm.TokenOffset;
                            }
                        }
                            if (foundCloseParen)
                            {
                                if (!string.IsNullOrEmpty(tokStrList[0]))
                                {
                                    string lutName = tokStrList[0];
                                    // The name slot is removed so that the remaining slots line up
                                    // one-to-one with the table's indices.
                                    tokStrList.RemoveAt(0);
                                    tokStrPos.RemoveAt(0);
                                    if (tokstrm.LutLookup != null)
                                    {
                                        Lut thisLut;
                                        if (tokstrm.LutLookup.Invoke(lutName, out thisLut))
                                        {
                            // Two inputs are needed for a 2-D table and one for a 1-D table. Both
                            // too few and too many are rejected below with different messages.
                            if (thisLut.Indices.Count == tokStrList.Count)
                                            {
                                                LutNode nd = new LutNode();
                                                nd.StartPos = tokenStart;
                                                nd.Lut = thisLut;
                                                for (int ix = 0; ix < tokStrList.Count; ix++)
                                                {
                                                    // An empty slot comes from adjacent commas or a
                                                    // trailing comma, as in "lut(t,,x)".
                                                    if (!string.IsNullOrEmpty(tokStrList[ix]))
                                                    {
                                                        // Each input is parsed with a fresh helper, because
                                                        // the shared helper is locked and positioned inside
                                                        // the current equation. The same delegates are
                                                        // passed on so that inputs can use channels, tables
                                                        // and constants.
                                                        MathNode nd2 = ParseString(tokStrList[ix], tokstrm.ChannelLookup, tokstrm.LutLookup, tokstrm.ConstantLookup, new TokenHelper(s_tokenList, " \t\r\n"));
                                                        nd.MathNodeList.Add(nd2);
                                                    }
                                                    else
                                                    {
                                                        throw new ParseException(tokStrPos[ix], tokstrm.TokenOffset, "Table input expected");
                                                }
                                            }
                                            // OpCount is set to the number of inputs, so the
                                            // node's arity always matches the table's indices.
                                            nd.OpCount = tokStrList.Count;
                                            node = nd;
                                        }
                                            else
                                            {
                                                if (tokStrList.Count < thisLut.Indices.Count)
                                                {
                                                    throw new ParseException(tokenStart, tokstrm.TokenOffset, "Insufficient number of inputs");
                                                }
                                                else
                                                {
                                                    string str = string.Format("The table supports only {0} inputs", thisLut.Indices.Count);
                                                    throw new ParseException(tokenStart, tokstrm.TokenOffset, str);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            string str = string.Format("Lookup table \"{0}\" is not defined", lutName);
                                            throw new ParseException(oldOffset + 2, tokstrm.TokenOffset, str);
                                        }
                                    }
                                    else
                                    {
                                        string str = string.Format("Lookup table \"{0}\" is not defined", lutName);
                                        throw new ParseException(oldOffset + 2, tokstrm.TokenOffset, str);
                                    }
                            }
                            else
                            {
                                    throw new ParseException(tokStrPos[0], tokstrm.TokenOffset, "Lookup table name expected");
                                }
                            }
                            else
                            {
                                throw new ParseException(lastPos, tokstrm.TokenOffset, "Expected )");
                            }
                        }
                        else
                        {
                            throw new ParseException(oldOffset + 1, tokstrm.TokenOffset, "Expected (");
                        }
                    }
                    else if (tok0 == "constant")
                    {
                        // The keyword syntax is constant(name). The resolved value is stored in
                        // the node at parse time, so a later change to the constant does not
                        // affect an already built tree.
                        string tTok = string.Empty;
                        if (tokstrm.NextToken(ref tTok) && tTok == "(")
                        {
                            bool foundCloseParen = false;
                            string constName = string.Empty;
                            int lastPos = oldOffset;
                            while (tokstrm.NextToken(ref tTok))
                            {
                                if (tTok == ")")
                                {
                                    foundCloseParen = true;
                                    break;
                                }
                                else
                                {
                                    if (constName.Length > 0)
                                    {
                                        // Name tokens are rejoined with single spaces. For
                                        // example, "constant(max  gain)" looks up "max gain", and
                                        // "constant(a+b)" looks up "a + b".
                                        constName = string.Format("{0} {1}", constName, tTok);
                                    }
                                    else
                                    {
                                        constName = tTok;
                                    }
                                    lastPos = tokstrm.TokenOffset;
                                }
                            }
                            // An empty name is reported before a missing ')'.
                            if (!string.IsNullOrEmpty(constName))
                            {
                                if (foundCloseParen)
                                {
                                    if (tokstrm.ConstantLookup != null)
                                    {
                                        double constVal;
                                        if (tokstrm.ConstantLookup.Invoke(constName, out constVal))
                                        {
                                            node = new ConstNode(constName, constVal);
                                            node.StartPos = tokenStart;
                                        }
                                        else
                                        {
                                            string str = string.Format("Constant \"{0}\" is not defined", constName);
                                            throw new ParseException(oldOffset + 2, tokstrm.TokenOffset, str);
                                        }
                                    }
                                    else
                                    {
                                        string str = string.Format("Constant \"{0}\" is not defined", constName);
                                        throw new ParseException(oldOffset + 2, tokstrm.TokenOffset, str);
                                    }
                                }
                                else
                                {
                                    throw new ParseException(lastPos, tokstrm.TokenOffset, "Expected )");
                                }
                            }
                            else
                            {
                                throw new ParseException(oldOffset + 2, tokstrm.TokenOffset, "Constant Name Expected");
                            }
                        }
                        else
                        {
                            throw new ParseException(oldOffset + 1, tokstrm.TokenOffset, "Expected (");
                        }
                    }
                        // Is it an operator?
                    else if (OpList.TryGetValue(tok0, out OperatorDefinition op))
                    {
                            switch (op.MathOperatorType)
                            {
                            case MathOperatorType.Lut:
                                LutNode lNd = new LutNode();
                                lNd.OpCount = op.Args;
                                // A table operator with one argument uses the powers-of-two table.
                                // Any other count uses the 24 x 24 table.
                                lNd.Lut = (op.Args == 1) ? s_pow2 : s_rates;
                                node = lNd;
                                    break;
                            case MathOperatorType.Multi:
                                NaryNode nd = new NaryNode();
                                // The fixed argument count is recorded here and checked once the
                                // argument list closes.
                                nd.OpCount = op.Args;
                                node = nd;
                                break;
                            case MathOperatorType.Binary:
                                node = new BinaryNode();
                                break;
                            case MathOperatorType.Unary:
                                node = new UnaryNode();
                                    break;
                                }
                            node.StartPos = tokenStart;
                            node.MathOperator = op.MathOperator;
                        }
                    else if (!IsChannel(ref tokstrm, ref node, ref token) && !IsRegister(ref node, ref token))
                        {
                            try
                            {
                            // The invariant culture makes "." the decimal point whatever the
                            // machine's locale. Forms such as "1e-3" are also accepted.
                            double val = Convert.ToDouble(token, CultureInfo.InvariantCulture);
                            node = new ConstNode(val);
                            node.StartPos = tokenStart;
                            }
                            catch
                            {
                                // Any conversion failure, whether bad format or overflow, is
                                // reported as a bad token at that token's span.
                                throw new ParseException(tokenStart, tokstrm.TokenOffset, string.Format("Bad token: {0}", token));
                            }
                        }
                    }
                oldOffset = tokstrm.TokenOffset;
                // Paths that build no node add nothing to the list. These are a function's
                // argument list, a comma inside a function, and ')'.
                if (node != null)
                {
                    node.EndPos = oldOffset;
                    nodeList.AddLast(node);
                }
            }

                // Some of these aren't really operators.
                CollapseUnary(ref nodeList);

                CollapseMults(ref nodeList);

                CollapseAdds(ref nodeList);

                CollapseShifts(ref nodeList);

                CollapseComparisons(ref nodeList);

                CollapseEquality(ref nodeList);

                CollapseBand(ref nodeList);

                CollapseBxor(ref nodeList);

                CollapseBor(ref nodeList);

                CollapseBland(ref nodeList);

                CollapseBlxor(ref nodeList);

                CollapseBlor(ref nodeList);

                CollapseSequence(ref nodeList);

                // Error conditions...
                if (nodeList.Count == 0)
                {
                // An empty list at the top level means an empty input, or parentheses with nothing
                // inside. Offset 0 tells the two cases apart.
                if (function == null)
                {
                    throw new ParseException(oldOffset, oldOffset + 1, oldOffset == 0 ? "No expression" : "Unmatched parenthesis");
                }
                else
                {
                    // Inside a function call, an empty list means an empty argument list, as in
                    // "rand()". The function then keeps whatever arguments it already has.
                    return null;
                }
            }

                MathNode rootNode = nodeList.First.Value;
                // A well-formed level folds down to exactly one node that has a value. Anything
                // left over means missing operands or two adjacent operands, as in "1 2".
                if (nodeList.Count != 1 || !rootNode.HasValue)
                {
                    MathNode lastNode = nodeList.Last.Value;
                    throw new ParseException(rootNode.EndPos, lastNode.StartPos, "Bad expression");
                }
            }
            catch (ParseException)
            {
                // Nodes built so far are disposed before the error propagates, because the caller
                // never receives them.
                foreach (MathNode nd in nodeList)
                    nd.Dispose();
                throw;
            }
            if (function == null)
            {
                return nodeList.First.Value;
            }
            else
            {
                // Arguments are inserted at the front because the deeper calls for later arguments
                // have already added theirs. This restores left-to-right order.
                function.MathNodeList.Insert(0, nodeList.First.Value);
                return null;
            }
        }
        
        /// <summary>
        /// Calls to this method are removed at compile time unless DEBUGMESSAGES is defined.
        /// </summary>
        [Conditional("DEBUGMESSAGES")]
        private static void ListDebug(string context, LinkedList<MathNode> nodeList, TokenHelper tokstrm)
        {
            int i = 0; // for indexing node number.
            for (LinkedListNode<MathNode> n = nodeList.First; n != null; n = n.Next)
            {
            }
        }

        [Conditional("DEBUGMESSAGES")]
        private static void NodeDebug(MathNode node, int index, TokenHelper tokstrm, int level)
        {
            if (node != null)
            {
                string tabs;

                tabs = string.Format("Node {0} {1} start {2} end {3} {4} ({5})",
                    index,
                    node.ToString(),
                    node.StartPos,
                    node.EndPos,
                    node.MathOperator,
                    tokstrm.InitialBuffer.Substring(node.StartPos, node.EndPos - node.StartPos));

                // The line is indented by one tab per tree level.
                tabs = tabs.PadLeft(tabs.Length + level, '\t');
            }
        }
    }
}
