/*
 * Abstract base for expression tree nodes, declaring each node type the XML serializer may meet
 * under the mathNode element. A node can flatten itself into a postfix operator list for
 * MathEvaluator, pass itself through a Traverse callback and offer an optimised replacement. It
 * can also report its stack effect and render itself as indented text. ApplyConversion wraps any
 * tree in a gain and offset correction.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "mathNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRootAttribute(ElementName = "mathNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlInclude(typeof(RegisterNode))]
    [XmlInclude(typeof(BinaryNode))]
    [XmlInclude(typeof(ChannelNode))]
    [XmlInclude(typeof(ConstNode))]
    [XmlInclude(typeof(LutNode))]
    [XmlInclude(typeof(NaryNode))]
    [XmlInclude(typeof(PolynomialNode))]
    [XmlInclude(typeof(UnaryNode))]
    public abstract class MathNode : IDisposable
    {
        #region Private fields

        private MathOperator m_mathOperator;

        /// <summary>
        /// Both positions default to -1 and are not serialized.
        /// </summary>
        private int m_startPos = -1;
        private int m_endPos = -1;

        #endregion

        #region Public Fields

        /// <summary>
        /// Selects the case that MathEvaluator.Evaluate runs for this node.
        /// </summary>
        [XmlAttribute("mathOperator")]
        public MathOperator MathOperator
        {
            get { return m_mathOperator;  }
            set { m_mathOperator = value; }
        }

        [XmlIgnore]
        public int StartPos
        {
            get { return m_startPos;  }
            set { m_startPos = value; }
        }

        [XmlIgnore]
        public int EndPos
        {
            get { return m_endPos;  }
            set { m_endPos = value; }
        }

        /// <summary>
        /// For NaryNode this is false for register pops, and otherwise true only when the child
        /// count matches the declared operand count.
        /// </summary>
        [XmlIgnore]
        public abstract bool HasValue
        {
            get;
        }

        #endregion

        #region Constructor / destructor

        public MathNode()
        {
        }

        public MathNode(MathOperator mathOperator)
        {
            m_mathOperator = mathOperator;
        }

        public virtual void Dispose()
        {
        }

        #endregion

        #region Protected virtual methods

        #endregion

        #region Public virtual methods

        /// <summary>
        /// Break the nested list of math expressions into one linear list.
        /// </summary>
        /// <param name="operatorList">List used to perform the flattening into.</param>
        public virtual void Flatten(ref List<MathNode> operatorList)
        {
            // A leaf adds only itself. NaryNode adds its children first, which puts the list in
            // postfix order.
            operatorList.Add(this);
        }

        public virtual MathNode Traverse(TraverseNodeCallbackDelegate treeCallback)
        {
            // The callback returns the node to use in place of this one; returning the same node
            // leaves the tree unchanged. A null callback keeps this node.
            if (treeCallback == null)
                return this;

            return treeCallback(this);
        }

        public virtual MathNode Optimise()
        {
            return this;
        }

        public virtual void CollapseNode(ref LinkedList<MathNode> list, LinkedListNode<MathNode> position)
        {
        }

        /// <summary>
        /// Builds node * gain + offset with the fewest operators. Both terms give a MultAdd, a
        /// single term gives a Plus or Mult, and gain 1 with offset 0 returns this node itself. For
        /// gain 2, offset 3 and a node value of 5, the result evaluates to 13.
        /// </summary>
        public MathNode ApplyConversion(double gain, double offset)
        {
            MathNode mathTreeTop = this;

            if (offset != 0.0)
            {
                if (gain != 1.0)
                {
                    NaryNode couplerNode = new NaryNode(MathOperator.MultAdd, 3);

                    couplerNode.MathNodeList.Add(this);
                    couplerNode.MathNodeList.Add(new ConstNode(gain));
                    couplerNode.MathNodeList.Add(new ConstNode(offset));

                    mathTreeTop = couplerNode;
                }
                else
                {
                    mathTreeTop = new BinaryNode(this, new ConstNode(offset), MathOperator.Plus);
                }
            }
            else if (gain != 1.0)
            {
                mathTreeTop = new BinaryNode(this, new ConstNode(gain), MathOperator.Mult);
            }

            return mathTreeTop;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reports how many values this node pops (off) and pushes (on); MathEvaluator.Validate
        /// sums these to check stack depth.
        /// </summary>
        public abstract void StackUsage(ref int off, ref int on);

        /// <summary>
        /// Renders from depth 0, one line per node.
        /// </summary>
        public string Render()
        {
            StringBuilder output = new StringBuilder();

            Render(output, 0);

            return output.ToString();
        }

        #endregion

        #region Internal Methods

        internal abstract void Render(StringBuilder output, int depth);

        #endregion
    }
}
