/*
 * Models a register operator as a leaf node with no children. The push variants put one value on
 * the evaluation stack and count as a value; the pop variants take one off and do not. HasValue
 * decides whether the node can serve as an operand during parsing, StackUsage reports its stack
 * effect, and Render writes it as a single indented line.
 */
using System.Text;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DordaVio.Calibration
{
    /// <summary>
    /// This nodes handles non-branching operators.
    /// </summary>
    [XmlType(TypeName = "RegisterNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName = "RegisterNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [DebuggerDisplay("RegisterNode: {MathOperator}")]
    public class RegisterNode : MathNode
    {
        /// <summary>
        /// Default constructor to ensure proper serialization suppor
        /// </summary>
        public RegisterNode() : base() { }

        #region Properties

        /// <summary>
        /// Determines whether this node has a value.
        /// </summary>
        [XmlIgnore]
        public override bool HasValue
        {
            get
            {
                // Defaults to false, so the pop variants and any other operator have no value.
                // UnaryNode.CollapseNode then rejects such a node as its operand with "Invalid
                // right operator".
                bool ret = false;
                switch (MathOperator)
                {
                    case MathOperator.PushY:
                    case MathOperator.PushA1:
                    case MathOperator.PushA2:
                    case MathOperator.PushA3:
                    case MathOperator.PushA4:
                    case MathOperator.PushA5:
                    case MathOperator.PushA6:
                        ret = true;
                        break;
                }
                return ret;
            }
        }

        #endregion

        /// <summary>
        /// Evaluatesuus the stack of the sub structure and determines required stack space offsets
        /// </summary>
        /// <param name="off">Required off stack space</param>
        /// <param name="on">Required on stack space</param>
        public override void StackUsage(ref int off, ref int on)
        {
            // Any operator not listed below keeps the default of one value taken and one value
            // left.
            off = 1; on = 1;
            switch (MathOperator)
            {
                case MathOperator.PushY:
                case MathOperator.PushA1:
                case MathOperator.PushA2:
                case MathOperator.PushA3:
                case MathOperator.PushA4:
                case MathOperator.PushA5:
                case MathOperator.PushA6:
                    // A push needs nothing from the stack and leaves one value on it.
                    off = 0; on = 1;
                    break;
                case MathOperator.PopY:
                case MathOperator.PopA1:
                case MathOperator.PopA2:
                case MathOperator.PopA3:
                case MathOperator.PopA4:
                case MathOperator.PopA5:
                case MathOperator.PopA6:
                    // A pop consumes one value and leaves nothing behind.
                    off = 1; on = 0;
                    break;
            }
        }

        internal override void Render(StringBuilder output, int depth)
        {
            // One tab per depth level lines this node up under its parent in the rendered tree.
            output.Append('\t', depth);
            output.AppendLine(this.MathOperator.ToString());
        }
    }
}
