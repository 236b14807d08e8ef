/*
 * A leaf node that stands for a named input channel. It carries the name and data type for XML,
 * plus a runtime Value that is not serialised. It reports off 0 and on 1, and it takes no
 * neighbours while parsing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "ChannelNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName = "ChannelNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [DebuggerDisplay("Channel: {Name}")]
    public class ChannelNode : MathNode
    {
        string m_name;
        object m_value;
        /// <summary>
        /// Int32 stays in place when the XML gives no data type.
        /// </summary>
        System.TypeCode m_dataType = System.TypeCode.Int32;

        public ChannelNode() : base(MathOperator.Channel)
        {
        }

        public override void StackUsage(ref int off, ref int on)
        {
            off = 0;
            on = 1;
        }

        /// <summary>
        /// A leaf has no operands, so the parse list is left as it is.
        /// </summary>
        public override void CollapseNode(ref LinkedList<MathNode> list, LinkedListNode<MathNode> position)
        {
        }

        [XmlAttribute("name")]
        public string Name
        {
            get { return m_name; }
            set
            {
                m_name = value;
            }
        }

        [XmlAttribute("dataType")]
        public System.TypeCode DataType
        {
            get { return m_dataType; }
            set { m_dataType = value;
            }
        }

        /// <summary>
        /// Always a value, so binary operators accept a channel as an operand.
        /// </summary>
        [XmlIgnore]
        public override bool HasValue
        {
            get
            {
                return true;
            }
        }

        [XmlIgnore]
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        internal override void Render(StringBuilder output, int depth)
        {
            output.Append('\t', depth); output.AppendLine(Name);
        }
    }
}
