namespace DordaVio.Calibration
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// This enum represents the basic stack operation types.  This lets to
    /// distinguish between how operators effect the stack.
    /// </summary>
    public enum MathOperatorType
    {
        /// <summary>
        /// operators that takes one and only one argument
        /// </summary>
        [XmlEnum("unary")]
        Unary,

        /// <summary>
        /// operators that take two and only two arguments
        /// </summary>
        [XmlEnum("binary")]
        Binary,

        /// <summary>
        /// operators that take more than two arguments or have an unpredictable nature
        /// </summary>
        [XmlEnum("multi")]
        Multi,

        /// <summary>
        /// operators that take no arguments but push one
        /// </summary>
        [XmlEnum("const")]
        Const,

        /// <summary>
        /// channel multi
        /// </summary>
        [XmlEnum("channel")]
        Channel,

        /// <summary>
        /// look up table multi
        /// </summary>
        [XmlEnum("lut")]
        Lut,

        /// <summary>
        /// does not take affect the stack, but pushes or pops a register
        /// </summary>
        [XmlEnum("register")]
        Register
    }


    /// <summary>
    /// this enum represent the different math operators
    /// </summary>
    /// <remarks>
    /// When modifying be sure to modify the corresponding maps
    /// for Pcode to Resx, as well as the OpcodeMap type.xml file
    /// </remarks>
    public enum MathOperator
    {
        /// <summary>
        /// The XmlEnum names are the text written into calibration XML, so renaming one breaks
        /// existing documents.
        /// </summary>
        [XmlEnum("stop")]
        Stop,

        [XmlEnum("const")]
        Const,

        [XmlEnum("const4")]
        Const4,

        [XmlEnum("rand")]
        Rand,

        [XmlEnum("pushY")]
        PushY,

        [XmlEnum("popY")]
        PopY,

        [XmlEnum("pushA1")]
        PushA1,

        [XmlEnum("popA1")]
        PopA1,

        [XmlEnum("pushA2")]
        PushA2,

        [XmlEnum("popA2")]
        PopA2,

        [XmlEnum("pushA3")]
        PushA3,

        [XmlEnum("popA3")]
        PopA3,

        [XmlEnum("pushA4")]
        PushA4,

        [XmlEnum("popA4")]
        PopA4,

        [XmlEnum("pushA5")]
        PushA5,

        [XmlEnum("popA5")]
        PopA5,

        [XmlEnum("pushA6")]
        PushA6,

        [XmlEnum("popA6")]
        PopA6,

        [XmlEnum("plus")]
        Plus,

        [XmlEnum("minus")]
        Minus,

        [XmlEnum("mult")]
        Mult,

        [XmlEnum("div")]
        Div,

        [XmlEnum("neg")]
        Neg,

        [XmlEnum("acos")]
        Acos,

        [XmlEnum("asin")]
        Asin,

        /// <summary>
        /// Without an XmlEnum attribute this member serializes under its own member name, unlike
        /// its lowercase neighbours.
        /// </summary>
        Atan,

        [XmlEnum("atan2")]
        Atan2,

        [XmlEnum("cos")]
        Cos,

        [XmlEnum("sin")]
        Sin,

        [XmlEnum("tan")]
        Tan,

        [XmlEnum("cosh")]
        Cosh,

        [XmlEnum("sinh")]
        Sinh,

        [XmlEnum("tanh")]
        Tanh,

        [XmlEnum("exp")]
        Exp,

        [XmlEnum("hypot")]
        Hypot,

        [XmlEnum("log")]
        Log,

        [XmlEnum("log10")]
        Log10,

        [XmlEnum("pow")]
        Pow,

        [XmlEnum("sqrt")]
        Sqrt,

        [XmlEnum("ceil")]
        Ceil,

        [XmlEnum("floor")]
        Floor,

        [XmlEnum("fabs")]
        Fabs,

        [XmlEnum("fmod")]
        Fmod,

        [XmlEnum("min")]
        Min,

        [XmlEnum("max")]
        Max,

        [XmlEnum("gt")]
        Gt,

        [XmlEnum("ge")]
        Ge,

        [XmlEnum("eq")]
        Eq,

        [XmlEnum("ne")]
        Ne,

        [XmlEnum("le")]
        Le,

        [XmlEnum("lt")]
        Lt,

        [XmlEnum("aand")]
        Aand,

        [XmlEnum("aor")]
        Aor,

        [XmlEnum("axor")]
        Axor,

        [XmlEnum("anot")]
        Anot,

        [XmlEnum("shl")]
        Shl,

        [XmlEnum("ashr")]
        Ashr,

        [XmlEnum("shr")]
        Shr,

        [XmlEnum("land")]
        Land,

        [XmlEnum("lor")]
        Lor,

        [XmlEnum("lxor")]
        Lxor,

        [XmlEnum("lnot")]
        Lnot,

        [XmlEnum("if")]
        If,

        [XmlEnum("channel")]
        Channel,

        [XmlEnum("lut")]
        Lut,

        [XmlEnum("castS8")]
        CastS8,

        [XmlEnum("castU8")]
        CastU8,

        [XmlEnum("castS16")]
        CastS16,

        [XmlEnum("castU16")]
        CastU16,

        [XmlEnum("castS32")]
        CastS32,

        [XmlEnum("castU32")]
        CastU32,

        [XmlEnum("multAdd")]
        MultAdd,

        [XmlEnum("addMult")]
        AddMult,

        [XmlEnum("seq")]
        Seq,

        [XmlEnum("dup")]
        Dup,

        [XmlEnum("poly")]
        Poly
    }


    /// <summary>
    /// these are the math registers or memory locations for data
    /// </summary>
    public enum MathRegister
    {
        /// <summary>
        /// The register names map to the push and pop operators above, with one push and one pop
        /// for each register.
        /// </summary>
        [XmlEnum("y")]
        Y,

        [XmlEnum("a1")]
        A1,

        [XmlEnum("a2")]
        A2,

        [XmlEnum("a3")]
        A3,

        [XmlEnum("a4")]
        A4,

        [XmlEnum("a5")]
        A5,

        [XmlEnum("a6")]
        A6
    }


    /// <summary>
    /// these are the optimization settings for the calibration math engine
    /// </summary>
    [Flags]
    public enum PcodeOptimizations
    {
        /// <summary>
        /// no optimizations
        /// </summary>
        None = 0,

        /// <summary>
        /// allows duplicate opcodes be replaced by other opcodes.  for the
        /// most part this is desirable except when a node operates on a register in place
        /// </summary>
        AllowDuplicateOperator = 1
    }


    /// <summary>
    /// The definitions for a given calibration.
    /// </summary>
    public struct Definitions
    {
        /// <summary>
        /// This is the max stack size
        /// </summary>
        public const int MaxStack = 128;

        /// <summary>
        /// this is the number of the registers
        /// </summary>
        /// <remarks>
        /// Y, A1, A2, A3, A4, A5, A6
        /// </remarks>
        public const int NumRegisters = 7;

    }


    /// <summary>
    /// callback used to hook up a channel node
    /// </summary>
    /// <param name="node">the channel node</param>
    public delegate void HookupChannelDelegate(ChannelNode node);


    /// <summary>
    /// callback used while traversing math nodes
    /// </summary>
    /// <param name="node">the visited node</param>
    /// <returns>the resulting node</returns>
    public delegate MathNode TraverseNodeCallbackDelegate(MathNode node);
}
