/*
 * Runs a flattened expression tree as a postfix program on a stack of doubles. Prepare flattens
 * the tree into the operator list, connects each channel node through the supplied callback,
 * zeroes the registers and runs an optional initialisation program. Evaluate then walks the list,
 * popping operands and pushing results, and leaves the final value on the caller's stack. Validate
 * walks the same list to check that the program leaves exactly one value. The registers and the
 * operator list persist between calls, so an initialisation program can seed registers that later
 * evaluations read.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DordaVio.Calibration
{
    /// <summary>
    /// Random source whose NextDouble returns the square root of a uniform sample. Results in [0,
    /// 1) therefore have density proportional to their value and cluster toward 1; for example, a
    /// uniform 0.25 becomes 0.5.
    /// </summary>
    public class RandomProportional : System.Random
    {
        protected override double Sample()
        {
            return System.Math.Sqrt(base.Sample());
        }
    }

    public class MathEvaluator : IDisposable
    {
        #region Private fields

        private MathNode m_mathTreeTop;
        /// <summary>
        /// Eight registers. The Push and Pop opcodes use index 0 for Y and indices 1 to 6 for A1 to
        /// A6. Values persist between Evaluate calls and are zeroed only by Prepare.
        /// </summary>
        private readonly double[] m_registers = new double[8];

        #endregion

        #region Static fields

        /// <summary>
        /// Static, so every evaluator draws from the same generator sequence.
        /// </summary>
        private static readonly RandomProportional s_randomNumberGenerator = new RandomProportional();

        #endregion

        #region Public Fields

        /// <summary>
        /// Exposes the live operator list, so changes made through it affect the next Evaluate.
        /// </summary>
        public List<MathNode> OpList
        {
            get { return m_opList; }
        }

        public MathNode MathTreeTop
        {
            get { return m_mathTreeTop; }
        }

        #endregion

        #region Constructor / destructor

        public MathEvaluator()
        {
        }

        public virtual void Dispose()
        {
            m_mathTreeTop = null;

            // With the list cleared, a later Evaluate without a new Prepare runs an empty program.
            m_opList.Clear();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Operator list in postfix order, built by Prepare and run by the single-argument
        /// Evaluate.
        /// </summary>
        private List<MathNode> m_opList = new List<MathNode>();

        public void Prepare(MathNode mathTreeTop, MathNode initTop, HookupChannelDelegate hookupChannel)
        {
            if (mathTreeTop == null)
                throw new ArgumentNullException("mathTreeTop");

            m_mathTreeTop = mathTreeTop;

            // Flatten appends to the list, so it is cleared first to drop any earlier operators.
            m_opList.Clear();
            m_mathTreeTop.Flatten(ref m_opList);

            // Every channel node must be connected before evaluation. A missing callback raises an
            // ArgumentException only when the program contains a channel, so pure arithmetic trees
            // can pass null.
            foreach (MathNode node in m_opList)
            {
                if (node is ChannelNode)
                {
                    if (hookupChannel != null)
                    {
                        hookupChannel((ChannelNode)node);
                    }
                    else
                    {
                        throw new ArgumentException("Argument cannot be null if channel nodes are present.", "hookupChannel");
                    }
                }
            }

            // Clear the registers every time we start a new evaluation.
            for (int site = 0; site < m_registers.Length; site++)
                m_registers[site] = 0.0;

            // Run the initialisation code before the first evaluation.
            if (initTop != null)
            {
                // The initialisation program gets its own list and stack, so m_opList is
                // untouched. Its only lasting effect is on the registers, which were zeroed just
                // before it runs; whatever it leaves on its stack is dropped.
                List<MathNode> localOpList = new List<MathNode>();

                initTop.Flatten(ref localOpList);

                Stack<double> stack = new Stack<double>(128);

                Evaluate(ref localOpList, ref stack);
            }
        }

        /// <summary>
        /// Simulates stack depth over the prepared list. Each operator first removes off values,
        /// then adds on values, while min and max track the lowest and highest depth reached. The
        /// caller's min and max are only moved outward, so they should be seeded, for example with
        /// zero. If two constants each report off 0 and on 1 and a Plus reports off 2 and on 1,
        /// depth goes 1, 2, then 0 and back to 1: max 2, min 0, final level 1, which is valid.
        /// </summary>
        public void Validate(ref int max, ref int min)
        {
            int off = 0;
            int on = 0;
            int level = 0;

            foreach (MathNode mathNode in m_opList)
            {
                // off and on are overwritten by each node's StackUsage. NaryNode sets off to its
                // child count and on to 1, or to 0 for the Pop opcodes.
                mathNode.StackUsage(ref off, ref on);

                // min is checked after the removal and max after the addition, so each records the
                // true low or high point of the step.
                level -= off;
                if (min > level) min = level;
                level += on;
                if (max < level) max = level;
            }

            // Checks run in order: more than one value left, exactly zero, then negative, each
            // with its own message.
            if (level > 1)
            {
                throw new System.Exception("Too many values added to the stack!");
            }
            else if (level == 0)
            {
                throw new System.Exception("No result left on stack to return!");
            }
            else if (level < 1)
            {
                throw new System.Exception("Too many values removed from the stack!");
            }
        }

        /// <summary>
        /// Interprets the instructions in order against the given stack. Because NaryNode.Flatten
        /// emits children last-first, the first child's value ends up on top, so the first Pop
        /// yields the first operand. Popping an empty stack throws InvalidOperationException. An
        /// opcode without a case throws and leaves the stack partly changed; otherwise the method
        /// returns true.
        /// </summary>
        public bool Evaluate(ref List<MathNode> instructions, ref Stack<double> stack)
        {
            double operandB;
            double operandA;

            foreach (MathNode mathNode in instructions)
            {
                switch (mathNode.MathOperator)
                {
                    case MathOperator.Const:
                    // Const4 is handled like Const: the node's value is pushed.
                    case MathOperator.Const4:
                        stack.Push(((ConstNode)mathNode).Value);
                        break;

                    case MathOperator.Rand:
                        stack.Push(s_randomNumberGenerator.NextDouble());
                        break;

                    // Push opcodes copy a register onto the stack. Pop opcodes move the top of the
                    // stack into a register and push nothing.
                    case MathOperator.PushY:
                        stack.Push(m_registers[0]);
                        break;

                    case MathOperator.PopY:
                        m_registers[0] = stack.Pop();
                        break;

                    case MathOperator.PushA1:
                        stack.Push(m_registers[1]);
                        break;

                    case MathOperator.PopA1:
                        m_registers[1] = stack.Pop();
                        break;

                    case MathOperator.PushA2:
                        stack.Push(m_registers[2]);
                        break;

                    case MathOperator.PopA2:
                        m_registers[2] = stack.Pop();
                        break;

                    case MathOperator.PushA3:
                        stack.Push(m_registers[3]);
                        break;

                    case MathOperator.PopA3:
                        m_registers[3] = stack.Pop();
                        break;

                    case MathOperator.PushA4:
                        stack.Push(m_registers[4]);
                        break;

                    case MathOperator.PopA4:
                        m_registers[4] = stack.Pop();
                        break;

                    case MathOperator.PushA5:
                        stack.Push(m_registers[5]);
                        break;

                    case MathOperator.PopA5:
                        m_registers[5] = stack.Pop();
                        break;

                    case MathOperator.PushA6:
                        stack.Push(m_registers[6]);
                        break;

                    case MathOperator.PopA6:
                        m_registers[6] = stack.Pop();
                        break;

                    case MathOperator.Plus:
                        stack.Push(stack.Pop() + stack.Pop());
                        break;

                    // First child minus second: operandB holds the first child, and the second pop
                    // yields the second child.
                    case MathOperator.Minus:
                        operandB = stack.Pop();
                        stack.Push(operandB - stack.Pop());
                        break;

                    case MathOperator.Mult:
                        stack.Push(stack.Pop() * stack.Pop());
                        break;

                    case MathOperator.Div:
                        operandB = stack.Pop();
                        operandA = stack.Pop();
                        // First child divided by second. A zero divisor yields 0 instead of
                        // infinity or NaN.
                        stack.Push((operandA != 0.0) ? operandB / operandA : 0.0);
                        break;

                    case MathOperator.Neg:
                        stack.Push(-stack.Pop());
                        break;

                    case MathOperator.Acos:
                        operandA = stack.Pop();

                        // Arguments outside -1..1 give 0 rather than NaN.
                        if ((operandA < -1.0) || (operandA > 1.0))
                            stack.Push(0.0);
                        else
                            stack.Push(System.Math.Acos(operandA));
                        break;

                    case MathOperator.Asin:
                        operandA = stack.Pop();

                        if ((operandA < -1.0) || (operandA > 1.0))
                            stack.Push(0.0);
                        else
                            stack.Push(System.Math.Asin(operandA));
                        break;

                    case MathOperator.Atan:
                        stack.Push(System.Math.Atan(stack.Pop()));
                        break;

                    case MathOperator.Atan2:
                        operandA = stack.Pop();
                        operandB = stack.Pop();

                        // The first child is the y argument and the second the x argument; both
                        // zero yields 0.
                        if ((operandA != 0.0) || (operandB != 0.0))
                            stack.Push(System.Math.Atan2(operandA, operandB));
                        else
                            stack.Push(0.0);
                        break;

                    case MathOperator.Cos:
                        stack.Push(System.Math.Cos(stack.Pop()));
                        break;

                    case MathOperator.Sin:
                        stack.Push(System.Math.Sin(stack.Pop()));
                        break;

                    case MathOperator.Tan:
                        stack.Push(System.Math.Tan(stack.Pop()));
                        break;

                    case MathOperator.Cosh:
                        stack.Push(System.Math.Cosh(stack.Pop()));
                        break;

                    case MathOperator.Sinh:
                        stack.Push(System.Math.Sinh(stack.Pop()));
                        break;

                    case MathOperator.Tanh:
                        stack.Push(System.Math.Tanh(stack.Pop()));
                        break;

                    case MathOperator.Exp:
                        stack.Push(System.Math.Exp(stack.Pop()));
                        break;

                    case MathOperator.Hypot:
                        {
                            operandA = stack.Pop();
                            operandB = stack.Pop();

                            // Length of the vector (a, b); for 3 and 4 it pushes 5.
                            stack.Push(System.Math.Sqrt(System.Math.Pow(operandA, 2.0) + System.Math.Pow(operandB, 2.0)));
                        }
                        break;

                    case MathOperator.Log:
                        operandA = stack.Pop();

                        // Here and for Log10 below, non-positive arguments give 0 instead of NaN
                        // or negative infinity.
                        stack.Push(operandA <= 0.0 ? 0.0 : System.Math.Log(operandA));
                        break;

                    case MathOperator.Log10:
                        operandA = stack.Pop();

                        stack.Push(operandA <= 0.0 ? 0.0 : System.Math.Log10(operandA));
                        break;

                    case MathOperator.Pow:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        // operandB is the base (first child) and operandA the exponent (second
                        // child). Zero to a non-positive power, or a non-positive base with a
                        // fractional exponent, gives 0. For example, base -8 with exponent 0.5
                        // pushes 0, while base -2 with exponent 3 pushes -8.
                        if ((operandB == 0.0 && operandA <= 0.0) ||
                            (operandB <= 0.0 && operandA != (int)operandA))
                        {
                            stack.Push(0.0);
                        }
                        else
                        {
                            stack.Push(System.Math.Pow(operandB, operandA));
                        }
                        break;

                    case MathOperator.Sqrt:
                        operandA = stack.Pop();

                        // Negative values give 0 rather than NaN.
                        stack.Push(operandA <= 0.0 ? 0.0 : System.Math.Sqrt(operandA));
                        break;

                    case MathOperator.Ceil:
                        stack.Push(System.Math.Ceiling(stack.Pop()));
                        break;

                    case MathOperator.Floor:
                        stack.Push(System.Math.Floor(stack.Pop()));
                        break;

                    case MathOperator.Fabs:
                        stack.Push(System.Math.Abs(stack.Pop()));
                        break;

                    case MathOperator.Fmod:
                        operandA = stack.Pop();
                        operandB = stack.Pop();

                        // Remainder of the first child divided by the second, taking the sign of
                        // the first; for example, -7 and 3 give -1. A zero divisor yields 0.
                        stack.Push((operandB == 0.0) ? 0.0 : operandA % operandB);
                        break;

                    case MathOperator.Min:
                        // Min and Max pop only one operand and overwrite the remaining one when
                        // needed, so exactly one value is left either way.
                        operandB = stack.Pop();

                        if (operandB < stack.Peek())
                        {
                            stack.Pop();
                            stack.Push(operandB);
                        }
                        break;

                    case MathOperator.Max:
                        operandB = stack.Pop();

                        if (operandB > stack.Peek())
                        {
                            stack.Pop();
                            stack.Push(operandB);
                        }
                        break;

                    case MathOperator.Gt:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        // Comparisons test the first child against the second and push 1.0 or 0.0;
                        // for example, Gt on 5 and 3 pushes 1.
                        stack.Push((operandB > operandA) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Ge:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        stack.Push((operandB >= operandA) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Eq:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        stack.Push((operandB == operandA) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Ne:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        stack.Push((operandB != operandA) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Le:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        stack.Push((operandB <= operandA) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Lt:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        stack.Push((operandB < operandA) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Aand:
                        {
                            operandB = stack.Pop();
                            operandA = stack.Pop();

                            // Bitwise opcodes truncate both operands to unsigned 32-bit integers
                            // and push the result back as a double. For example, 12.7 and 10 give
                            // 12 & 10 = 8.
                            uint ua = (uint)operandA;
                            uint ub = (uint)operandB;

                            stack.Push(ua & ub);
                        }
                        break;

                    case MathOperator.Aor:
                        {
                            operandB = stack.Pop();
                            operandA = stack.Pop();

                            uint ua = (uint)operandA;
                            uint ub = (uint)operandB;

                            stack.Push(ua | ub);
                        }
                        break;

                    case MathOperator.Axor:
                        {
                            operandB = stack.Pop();
                            operandA = stack.Pop();

                            uint ua = (uint)operandA;
                            uint ub = (uint)operandB;

                            stack.Push(ua ^ ub);
                        }
                        break;

                    case MathOperator.Anot:
                        {
                            uint ua = (uint)stack.Pop();

                            // Inverts all 32 bits, so 0 becomes 4294967295.
                            stack.Push(~ua);
                        }
                        break;

                    case MathOperator.Shl:
                        {
                            // The first child is the value and the second the shift count. A
                            // negative value or a count above 31 gives 0, and values above
                            // UInt32.MaxValue clamp to it. A count of zero or less leaves the
                            // value unchanged, and other counts are truncated, so 3 shifted by 4.9
                            // gives 48.
                            operandA = stack.Pop();
                            operandB = stack.Pop();

                            if (operandA < 0.0)
                            {
                                stack.Push(0);
                            }
                            else if (operandB > 31.0)
                            {
                                stack.Push(0);
                            }
                            else
                            {
                                uint ua = (operandA > (double)UInt32.MaxValue) ? UInt32.MaxValue : (uint)operandA;

                                if (operandB <= 0.0)
                                {
                                    stack.Push(ua);
                                }
                                else
                                {
                                    int ub = (int)operandB;

                                    stack.Push(ua << ub);
                                }
                            }
                        }
                        break;

                    case MathOperator.Shr:
                        {
                            // Same rules as Shl, but shifting right with zero fill; for example,
                            // 48 shifted by 4 gives 3.
                            operandA = stack.Pop();
                            operandB = stack.Pop();

                            if (operandA < 0.0)
                            {
                                stack.Push(0);
                            }
                            else if (operandB > 31.0)
                            {
                                stack.Push(0);
                            }
                            else
                            {
                                uint ua = (operandA > (double)UInt32.MaxValue) ? UInt32.MaxValue : (uint)operandA;

                                if (operandB <= 0.0)
                                {
                                    stack.Push(ua);
                                }
                                else
                                {
                                    int ub = (int)operandB;

                                    stack.Push(ua >> ub);
                                }
                            }
                        }
                        break;

                    case MathOperator.Ashr:
                        {
                            // Signed shift. Counts above 31 reduce the value to its sign, 0 or -1.
                            // Values at or above Int32.MaxValue clamp to it. The sign bit is
                            // copied in, so -8 shifted by 1 gives -4.
                            operandA = stack.Pop();
                            operandB = stack.Pop();

                            if (operandB > 31.0)
                            {
                                // Take sign of seed value
                                stack.Push((operandA >= 0.0) ? 0 : -1);
                            }
                            else
                            {
                                int ua = (operandA < (double)Int32.MaxValue) ? (int)operandA : Int32.MaxValue;

                                if (operandB <= 0.0)
                                {
                                    stack.Push(ua);
                                }
                                else
                                {
                                    int ub = (int)operandB;

                                    stack.Push(ua >> ub);
                                }
                            }
                        }
                        break;

                    case MathOperator.Land:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        // Logical opcodes treat any nonzero value as true and push 1.0 or 0.0.
                        stack.Push((operandA != 0.0 && operandB != 0.0) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Lor:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        stack.Push((operandA != 0.0 || operandB != 0.0) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Lxor:
                        operandB = stack.Pop();
                        operandA = stack.Pop();

                        stack.Push(((operandA == 0.0) ^ (operandB == 0.0)) ? 1.0 : 0.0);
                        break;

                    case MathOperator.Lnot:
                        operandA = stack.Pop();

                        stack.Push((operandA == 0.0) ? 1.0 : 0.0);
                        break;

                    case MathOperator.If:
                        // Operands are the condition (first child), the then-value and the
                        // else-value. A nonzero condition discards the else-value and pushes the
                        // then-value; otherwise the else-value stays on the stack. For example,
                        // condition 1 with values 7 and 9 leaves 7.
                        operandA = stack.Pop();
                        operandB = stack.Pop();

                        if (operandA != 0.0)
                        {
                            stack.Pop();
                            stack.Push(operandB);
                        }
                        break;

                    case MathOperator.MultAdd:
                        {
                            // First child times second, plus third. ApplyConversion builds
                            // MultAdd(node, gain, offset) in this order, so a node value of 5 with
                            // gain 2 and offset 3 gives 13.
                            operandB = stack.Pop();
                            operandA = stack.Pop();

                            stack.Push((operandA * operandB) + stack.Pop());
                        }
                        break;

                    case MathOperator.AddMult:
                        {
                            // Sum of the first two children, multiplied by the third.
                            operandB = stack.Pop();
                            operandA = stack.Pop();

                            stack.Push((operandA + operandB) * stack.Pop());
                        }
                        break;

                    case MathOperator.CastS8:
                        {
                            operandA = stack.Pop();

                            // Values below Int32.MaxValue are truncated and keep only their low 8
                            // bits as a signed byte, so 200 becomes -56. Larger values give -1.
                            stack.Push((operandA < Int32.MaxValue) ? (sbyte)(int)operandA : -1);
                        }
                        break;

                    case MathOperator.CastU8:
                        {
                            operandA = stack.Pop();

                            // Negative values give 0. Others keep their low 8 bits, so 300 becomes
                            // 44, and values at or above UInt32.MaxValue give 255.
                            if (operandA < 0.0)
                            {
                                stack.Push(0);
                            }
                            else
                            {
                                stack.Push((operandA < UInt32.MaxValue) ? (byte)(uint)operandA : byte.MaxValue);
                            }
                        }
                        break;

                    case MathOperator.CastS16:
                        {
                            operandA = stack.Pop();

                            // Same as CastS8 with 16 bits: 40000 becomes -25536.
                            stack.Push((operandA < Int32.MaxValue) ? (short)(int)operandA : -1);
                        }
                        break;

                    case MathOperator.CastU16:
                        {
                            operandA = stack.Pop();

                            // Same as CastU8 with 16 bits: 70000 becomes 4464, and very large
                            // values give 65535.
                            if (operandA < 0.0)
                            {
                                stack.Push(0);
                            }
                            else
                            {
                                stack.Push((operandA < UInt32.MaxValue) ? (ushort)(uint)operandA : ushort.MaxValue);
                            }
                        }
                        break;

                    case MathOperator.CastS32:
                        operandA = stack.Pop();

                        // Values at or above Int32.MaxValue clamp to it; others are truncated
                        // toward zero.
                        stack.Push((operandA < Int32.MaxValue) ? (int)(operandA) : Int32.MaxValue);
                        break;

                    case MathOperator.CastU32:
                        operandA = stack.Pop();

                        // Values below UInt32.MaxValue are truncated, and the int round trip keeps
                        // the same 32 bits. Larger values give -1 reinterpreted as 4294967295.
                        stack.Push((uint)((operandA < UInt32.MaxValue) ? (int)(uint)(operandA) : -1));
                        break;

                    case MathOperator.Lut:
                        {
                            Lut lut = ((LutNode)mathNode).Lut;

                            // Each index pops one input, with the first index taking the top of
                            // the stack, and stores its site and fraction in the LutIndex itself.
                            // CalculateTable is called only after all indices are set, with the
                            // last index position, the table values and 0.
                            foreach (LutIndex index in lut.Indices)
                            {
                                double lutIndex = stack.Pop();

                                index.CalculateIndex(lutIndex);
                            }

                            stack.Push(lut.CalculateTable(lut.Indices.Count - 1, lut.Values, 0));
                        }
                        break;

                    case MathOperator.Channel:
                        {
                            ChannelNode channelNode = ((ChannelNode)mathNode);

                            // A missing or NaN channel value reads as 0.
                            if (channelNode.Value == null)
                            {
                                stack.Push(0.0);
                            }
                            else if ((channelNode.Value is double) && (Double.IsNaN((double)channelNode.Value)))
                            {
                                stack.Push(0.0);
                            }
                            else
                            {
                                try
                                {
                                    // The value is converted first to the channel's declared type,
                                    // then to double. Any failure during either conversion reads
                                    // as 0.
                                    stack.Push(System.Convert.ToDouble(System.Convert.ChangeType(channelNode.Value, channelNode.DataType)));
                                }
                                catch
                                {
                                    stack.Push(0.0);
                                }
                            }
                        }
                        break;

                    case MathOperator.Dup:
                        // Pushes a copy of the top value, so the next operator sees it twice.
                        // NaryNode.Optimise uses this to square a value as Dup followed by Mult.
                        stack.Push(stack.Peek());
                        break;

                    case MathOperator.Seq:
                        // Seq neither pops nor pushes.
                        break;

                    case MathOperator.Poly:
                        {
                            PolynomialNode polyNode = (PolynomialNode)mathNode;

                            // Horner's method over the coefficients taken last to first, so
                            // Coefficients[i] multiplies value to the power i. For {1, 2, 3} and
                            // value 2: 3, then 2 + 2 * 3 = 8, then 1 + 2 * 8 = 17. An empty
                            // coefficient list gives 0.
                            double value = stack.Pop();
                            double temp = 0.0;

                            bool first = true;

                            foreach (double coefficient in Enumerable.Reverse<double>(polyNode.Coefficients))
                            {
                                if (first)
                                {
                                    temp = coefficient;
                                    first = false;
                                }
                                else
                                {
                                    temp = coefficient + (value * temp);
                                }
                            }

                            stack.Push(temp);
                        }
                        break;

                    default:
                        throw new System.Exception("Unrecognized MathOperator");
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the list built by Prepare. Before Prepare the list is empty and nothing is pushed.
        /// </summary>
        public bool Evaluate(ref Stack<double> piStackPtr)
        {
            return Evaluate(ref m_opList, ref piStackPtr);
        }

        #endregion
    }
}
