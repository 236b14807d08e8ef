/*
 * A unary node that applies a polynomial to its child's value, with coefficients ordered from the
 * constant term upward. Optimise reduces it to a constant or a linear conversion on the child, or
 * else keeps it, depending on how many coefficients remain after trailing zeros are cut. Render
 * prints it as a formula under the operator name.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "PolynomialNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName="PolynomialNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [DebuggerDisplay("Polynomial: {Child}, {string.Join(\", \", Coefficients), nq}")]
    public class PolynomialNode : UnaryNode
    {
        /// <summary>
        /// Superscript forms of 0 to 9, indexed by digit value for exponents.
        /// </summary>
        const string s_superscriptDigits = "⁰¹²³⁴⁵⁶⁷⁸⁹";

        /// <summary>
        /// Setting Poly here means nodes created by XML deserialisation carry the operator too.
        /// </summary>
        public PolynomialNode()
        {
            MathOperator = MathOperator.Poly;
        }

        /// <summary>
        /// Index i holds the coefficient of x to the power i; null counts as no coefficients.
        /// </summary>
        [XmlAttribute("coefficients")]
        public double[] Coefficients { get; set; }

        public override MathNode Optimise()
        {
            base.Optimise();
            MathNode resultNode;
            var count = Coefficients?.Length ?? 0;

            // remove any leading zeros, they are pointless
            if (count > 0)
            {
                // count ends at the position of the last non-zero coefficient, so [1, 2, 0, 0] is
                // cut to [1, 2] and all zeros give 0; zeros before that position stay.
                var runningCount = 0;
                count = 0;
                foreach (var k in Coefficients)
                {
                    runningCount++;
                    if(k != 0)
                        count = runningCount;
                }
                if (count < Coefficients.Length)
                {
                    var cf = new double[count];
                    for (var i = 0; i < count; i++)
                        cf[i] = Coefficients[i];
                    Coefficients = cf;
                }
            }

            switch (count)
            {
                // No non-zero coefficient at all means the polynomial is 0 whatever the child is.
                case 0:
                    resultNode = new ConstNode(0);
                    break;

                case 1:
                    resultNode = new ConstNode(Coefficients[0]);
                    break;

                // With [3, 2] and a constant child of 5, the result is ConstNode(2 × 5 + 3 = 13);
                // otherwise the child's ApplyConversion receives gradient 2 and offset 3.
                case 2:
                    var gradient = Coefficients[1];
                    var offset = Coefficients[0];
                    if (Child is ConstNode child)
                    {
                        resultNode = new ConstNode(gradient * child.Value + offset);
                    }
                    else
                    {
                        resultNode = Child.ApplyConversion(gradient, offset);
                    }
                    break;

                // For degree two and up, a constant child is evaluated through MathEvaluator on
                // this node, and the value on top of the stack becomes the replacement constant.
                default:
                    if (Child is ConstNode)
                    {
                        var operandStack = new Stack<double>(128);
                        var evaluator = new MathEvaluator();
                        evaluator.Prepare(this, null, null);
                        evaluator.Evaluate(ref operandStack);
                        return new ConstNode(operandStack.Peek());
                    }
                    else
                    {
                        resultNode = this;
                    }
                    break;
            }

            return resultNode;
        }

        public override void CollapseNode(ref LinkedList<MathNode> list, LinkedListNode<MathNode> position)
        {
        }

        public override void StackUsage(ref int off, ref int on)
        {
            off = 1;
            on = 1;
        }

        /// <summary>
        /// Prints the operator name, then a formula at the same indent. One coefficient prints as y
        /// = c. Two print the child, then y = gradient x + offset. More print as a sum: [1, 2, 3]
        /// gives y = 1 + 2x + 3x².
        /// </summary>
        internal override void Render(StringBuilder output, int depth)
        {
            output.Append('\t', depth); output.AppendLine(MathOperator.ToString());
            if (Coefficients?.Length > 0)
            {
                output.Append('\t', depth);
                switch (Coefficients.Length)
                {
                    case 0:
                        output.AppendLine("y = 0");
                        break;

                    case 1:
                        output.AppendLine($"y = {Coefficients[0]}");
                        break;

                    case 2:
                        output.Append("x = ");
                        Child?.Render(output, depth);
                        var gradient = Coefficients[1];
                        var offset = Coefficients[0];
                        output.Append('\t', depth); output.AppendLine($"y = {gradient}x + {offset}");
                        break;

                    default:
                        output.Append("x = ");
                        Child?.Render(output, depth);
                        output.Append('\t', depth); output.Append("y = ");
                        var first = false;
                        for (int j = 0; j < Coefficients.Length; j++)
                        {
                            if (j == 0)
                            {
                                output.Append($"{Coefficients[j]}");
                                first = true;
                            }
                            else
                            {
                                if (first)
                                    output.Append(" + ");
                                if (j == 1)
                                    output.Append($"{Coefficients[j]}x");
                                else
                                    output.Append($"{Coefficients[j]}x{Superscript(j)}");
                                first = true;
                            }
                        }
                        output.AppendLine();
                        break;
                }
            }
        }

        /// <summary>
        /// Maps each decimal digit through its character code minus 48, the code of '0', so 12
        /// becomes ¹²; it is called only for exponents of 2 and up.
        /// </summary>
        static string Superscript(int value)
        {
            return new string(value.ToString().Select(x => s_superscriptDigits[x - 48]).ToArray());
        }
    }
}
