/*
 * A leaf node holding a numeric constant, serialised as a value attribute; the optional Name is
 * kept in memory only. It reports off 0 and on 1, takes no neighbours while parsing, and renders
 * as its value at the given indent.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "ConstNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName = "ConstNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [DebuggerDisplay("ConstNode: {Value}")]
    public class ConstNode : MathNode
    {
        double m_value;
        string m_name;

        public ConstNode() : base(MathOperator.Const)
        {
        }

        /// <summary>
        /// Builds an unnamed constant, as the optimisers do for folded results.
        /// </summary>
        public ConstNode(double val) : base(MathOperator.Const)
        {
            m_value = val;
        }

        public ConstNode(string name, double val) : base(MathOperator.Const)
        {
            m_name = name;
            m_value = val;
        }

        public override void StackUsage(ref int off, ref int on)
        {
            off = 0;
            on = 1;
        }

        public override void CollapseNode(ref LinkedList<MathNode> list, LinkedListNode<MathNode> position)
        {
        }

        /// <summary>
        /// Settable after construction: BinaryNode's rules change this value in place when they
        /// negate, invert or merge constants.
        /// </summary>
        [XmlAttribute("value")]
        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        [XmlIgnore]
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Always a value, so a constant can be taken as an operand.
        /// </summary>
        [XmlIgnore]
        public override bool HasValue
        {
            get
            {
                return true;
            }
        }

        internal override void Render(StringBuilder output, int depth)
        {
            output.Append('\t', depth); output.AppendLine(Value.ToString());
        }
    }
}
