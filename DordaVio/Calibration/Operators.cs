/*
 * Defines the fixed table of operator tokens for the expression language. Each entry pairs the
 * token text with its kind, the MathOperator it produces and an argument count. Both types are
 * internal and marked obsolete. The table is a static readonly array, set up once when the class
 * is first used.
 */
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;

namespace DordaVio.Calibration
{
    /// <summary>
    /// An immutable record for one token: every field is readonly and is set only by the
    /// constructor.
    /// </summary>
    [System.Obsolete("This class is only used by the also obsolete EquationParser")]
    internal struct OperatorDefinition
    {
        /// <summary>
        /// Text matched in the input, such as "+" or "atan2".
        /// </summary>
        public readonly string Token;
        /// <summary>
        /// Binary, Unary or Multi in the table below.
        /// </summary>
        public readonly MathOperatorType MathOperatorType;
        /// <summary>
        /// Operator placed in the tree; some differ from their text, such as "choose" to If and
        /// "a0" to PopY.
        /// </summary>
        public readonly MathOperator MathOperator;
        /// <summary>
        /// Used by Multi entries, from 0 for rand up to 3 for choose; every Binary and Unary entry
        /// in the table uses 0.
        /// </summary>
        public readonly int ArgumentCount;

        /// <summary>
        /// Copies the four values as given.
        /// </summary>
        public OperatorDefinition(string token, MathOperatorType mathOperatorType, MathOperator mathOperator, int argumentCount)
        {
            Token = token;
            MathOperatorType = mathOperatorType;
            MathOperator = mathOperator;
            ArgumentCount = argumentCount;
        }
    }

    /// <summary>
    /// Static holder for the standard token list.
    /// </summary>
    [System.Obsolete("This class is only used by the also obsolete EquationParser")]
    internal static class OperatorDefinitions
    {
        /// <summary>
        /// Some tokens share a prefix, such as "&lt;" with "&lt;&lt;" and "&lt;=", "&amp;" with
        /// "&amp;&amp;", and "log" with "log10", so a longest-first match is needed to tell them
        /// apart. ";" maps to Seq, which BinaryNode flattens left to right and lets take operands
        /// without a value. "&gt;&gt;" maps to Ashr, while the function "shr" maps to Shr with two
        /// arguments. The casts s8 to u32 and the functions a0 to a6 each take one argument.
        /// </summary>
        public static readonly OperatorDefinition[] StandardOperators = new OperatorDefinition[] {
            new OperatorDefinition("rand", MathOperatorType.Multi, MathOperator.Rand, 0),

            new OperatorDefinition("+", MathOperatorType.Binary, MathOperator.Plus, 0),
            new OperatorDefinition("-", MathOperatorType.Binary, MathOperator.Minus, 0),
            new OperatorDefinition("*", MathOperatorType.Binary, MathOperator.Mult, 0),
            new OperatorDefinition("/", MathOperatorType.Binary, MathOperator.Div, 0),
            new OperatorDefinition("acos", MathOperatorType.Multi, MathOperator.Acos, 1),
            new OperatorDefinition("asin", MathOperatorType.Multi, MathOperator.Asin, 1),
            new OperatorDefinition("atan", MathOperatorType.Multi, MathOperator.Atan, 1),
            new OperatorDefinition("atan2", MathOperatorType.Multi, MathOperator.Atan2, 2),
            new OperatorDefinition("cos", MathOperatorType.Multi, MathOperator.Cos, 1),
            new OperatorDefinition("sin", MathOperatorType.Multi, MathOperator.Sin, 1),
            new OperatorDefinition("tan", MathOperatorType.Multi, MathOperator.Tan, 1),
            new OperatorDefinition("cosh", MathOperatorType.Multi, MathOperator.Cosh, 1),
            new OperatorDefinition("sinh", MathOperatorType.Multi, MathOperator.Sinh, 1),
            new OperatorDefinition("tanh", MathOperatorType.Multi, MathOperator.Tanh, 1),
            new OperatorDefinition("exp", MathOperatorType.Multi, MathOperator.Exp, 1),
            new OperatorDefinition("hypot", MathOperatorType.Multi, MathOperator.Hypot, 2),
            new OperatorDefinition("log", MathOperatorType.Multi, MathOperator.Log, 1),
            new OperatorDefinition("log10", MathOperatorType.Multi, MathOperator.Log10, 1),
            new OperatorDefinition("pow", MathOperatorType.Multi, MathOperator.Pow, 2),
            new OperatorDefinition("sqrt", MathOperatorType.Multi, MathOperator.Sqrt, 1),
            new OperatorDefinition("ceil", MathOperatorType.Multi, MathOperator.Ceil, 1),
            new OperatorDefinition("floor", MathOperatorType.Multi, MathOperator.Floor, 1),
            new OperatorDefinition("fabs", MathOperatorType.Multi, MathOperator.Fabs, 1),
            new OperatorDefinition("fmod", MathOperatorType.Multi, MathOperator.Fmod, 2),
            new OperatorDefinition("min", MathOperatorType.Multi, MathOperator.Min, 2),
            new OperatorDefinition("max", MathOperatorType.Multi, MathOperator.Max, 2),
            new OperatorDefinition(">", MathOperatorType.Binary, MathOperator.Gt, 0),
            new OperatorDefinition(">=", MathOperatorType.Binary, MathOperator.Ge, 0),
            new OperatorDefinition("==", MathOperatorType.Binary, MathOperator.Eq, 0),
            new OperatorDefinition("!=", MathOperatorType.Binary, MathOperator.Ne, 0),
            new OperatorDefinition("<=", MathOperatorType.Binary, MathOperator.Le, 0),
            new OperatorDefinition("<", MathOperatorType.Binary, MathOperator.Lt, 0),
            new OperatorDefinition("&", MathOperatorType.Binary, MathOperator.Aand, 0),
            new OperatorDefinition("|", MathOperatorType.Binary, MathOperator.Aor, 0),
            new OperatorDefinition("^", MathOperatorType.Binary, MathOperator.Axor, 0),
            new OperatorDefinition("~", MathOperatorType.Unary, MathOperator.Anot, 0),
            new OperatorDefinition("<<", MathOperatorType.Binary, MathOperator.Shl, 0),
            new OperatorDefinition(">>", MathOperatorType.Binary, MathOperator.Ashr, 0),
            new OperatorDefinition("shr", MathOperatorType.Multi, MathOperator.Shr, 2),
            new OperatorDefinition("&&", MathOperatorType.Binary, MathOperator.Land, 0),
            new OperatorDefinition("||", MathOperatorType.Binary, MathOperator.Lor, 0),
            new OperatorDefinition("^^", MathOperatorType.Binary, MathOperator.Lxor, 0),
            new OperatorDefinition("!", MathOperatorType.Unary, MathOperator.Lnot, 0),
            new OperatorDefinition("choose", MathOperatorType.Multi, MathOperator.If, 3),
            new OperatorDefinition("s8", MathOperatorType.Multi, MathOperator.CastS8, 1),
            new OperatorDefinition("u8", MathOperatorType.Multi, MathOperator.CastU8, 1),
            new OperatorDefinition("s16", MathOperatorType.Multi, MathOperator.CastS16, 1),
            new OperatorDefinition("u16", MathOperatorType.Multi, MathOperator.CastU16, 1),
            new OperatorDefinition("s32", MathOperatorType.Multi, MathOperator.CastS32, 1),
            new OperatorDefinition("u32", MathOperatorType.Multi, MathOperator.CastU32, 1),
            new OperatorDefinition(";", MathOperatorType.Binary, MathOperator.Seq, 0),
            new OperatorDefinition("a0", MathOperatorType.Multi, MathOperator.PopY, 1),
            new OperatorDefinition("a1", MathOperatorType.Multi, MathOperator.PopA1, 1),
            new OperatorDefinition("a2", MathOperatorType.Multi, MathOperator.PopA2, 1),
            new OperatorDefinition("a3", MathOperatorType.Multi, MathOperator.PopA3, 1),
            new OperatorDefinition("a4", MathOperatorType.Multi, MathOperator.PopA4, 1),
            new OperatorDefinition("a5", MathOperatorType.Multi, MathOperator.PopA5, 1),
            new OperatorDefinition("a6", MathOperatorType.Multi, MathOperator.PopA6, 1),
        };

    }
}
