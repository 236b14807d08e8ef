/*
 * Node holding a list of child operands and a declared operand count, used for multi-input
 * operators. Flatten and Traverse visit children last-first and then the node itself, so the first
 * child's value sits on top of the stack when the operator runs. Optimise works bottom-up.
 * Children are optimised and replaced in place, and a node whose children all became constants is
 * evaluated once into a ConstNode. MultAdd and squaring Pow nodes are rewritten, while register
 * pops and Rand are never folded.
 */
using System;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Diagnostics;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "NaryNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRootAttribute(ElementName = "NaryNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [DebuggerDisplay("NaryNode: {MathOperator}")]
    public class NaryNode : MathNode
    {
        #region Private Fields

        private List<MathNode> m_mathNodeList = new List<MathNode>();

        /// <summary>
        /// Declared number of operands; HasValue compares the child count against it.
        /// </summary>
        private int m_operatorCount = 0;

        #endregion

        #region Public Fields

        [XmlElement("mathNodeList", typeof(List<MathNode>))]
        public List<MathNode> MathNodeList
        {
            get { return m_mathNodeList;  }
            set { m_mathNodeList = value; }
        }

        [XmlAttribute("operatorCount")]
        public int OpCount
        {
            get { return m_operatorCount;  }
            set { m_operatorCount = value; }
        }

        [XmlIgnore]
        public override bool HasValue
        {
            get
            {
                switch (MathOperator)
                {
                    // Register pops store their operand and leave nothing on the stack, so they
                    // have no value.
                    case MathOperator.PopY:
                    case MathOperator.PopA1:
                    case MathOperator.PopA2:
                    case MathOperator.PopA3:
                    case MathOperator.PopA4:
                    case MathOperator.PopA5:
                    case MathOperator.PopA6:
                        return false;

                    default:
                        // Other operators have a value only when exactly the declared number of
                        // operands is present; a MultAdd built with count 3 reports true once it
                        // holds three children.
                        return m_mathNodeList.Count == m_operatorCount;
                }
           }
        }

        #endregion

        #region Constructor / destructor

        public NaryNode()
            : base()
        {
        }

        public NaryNode(MathOperator mathOperator, int count)
            : base(mathOperator)
        {
            m_operatorCount = count;
        }

        public override void Dispose()
        {
            m_mathNodeList.Clear();

            base.Dispose();
        }

        #endregion

        #region Public Methods

        public override void Flatten(ref List<MathNode> operatorList)
        {
            if (m_mathNodeList.Count > 0)
            {
                // Children are emitted last-first and then this node. For Minus with children {a,
                // b} the list is b, a, Minus, so a is popped first and the result is a - b.
                for (int site = m_mathNodeList.Count - 1; site > -1; site--)
                {
                    m_mathNodeList[site].Flatten(ref operatorList);
                }
            }

            base.Flatten(ref operatorList);
        }

        public override void StackUsage(ref int off, ref int on)
        {
            // Each child leaves one value, so the node pops as many values as it has children.
            off = m_mathNodeList.Count;

            switch (MathOperator)
            {
                case MathOperator.PopY:
                case MathOperator.PopA1:
                case MathOperator.PopA2:
                case MathOperator.PopA3:
                case MathOperator.PopA4:
                case MathOperator.PopA5:
                case MathOperator.PopA6:
                    on = 0;
                    break;

                default:
                    on = 1;
                    break;
            }
        }

        public override MathNode Traverse(TraverseNodeCallbackDelegate treeCallback)
        {
            if (m_mathNodeList.Count > 0)
            {
                // Children are visited last-first and replaced when the callback returns a
                // different node. The callback then runs on this node, and its result becomes the
                // return value.
                for (int site = m_mathNodeList.Count - 1; site > -1; site--)
                {
                    MathNode mathNode = m_mathNodeList[site];

                    MathNode alternateNode = mathNode.Traverse(treeCallback);

                    // Was this the same node we started with?
                    if (alternateNode != mathNode)
                        m_mathNodeList[site] = alternateNode;
                }
            }

            return base.Traverse(treeCallback);
        }

        public override MathNode Optimise()
        {
            MathNode returnNode = this;

            // Random values must never be folded into constants.
            if (MathOperator == MathOperator.Rand)
                return returnNode;

            // Optimize children and check for all constants.
            bool allConstants = true;

            switch (MathOperator)
            {
                // Register pops write state, so they are kept even when their operand is constant.
                case MathOperator.PopY:
                case MathOperator.PopA1:
                case MathOperator.PopA2:
                case MathOperator.PopA3:
                case MathOperator.PopA4:
                case MathOperator.PopA5:
                case MathOperator.PopA6:
                    allConstants = false;
                    break;
            }

            for (int site = 0; site < m_mathNodeList.Count; site++)
            {
                MathNode mathNode = m_mathNodeList[site];

                // Each child is optimised first, so constants fold from the leaves upward.
                MathNode optimisedNode = mathNode.Optimise();

                // Is the optimised node different than the one currently in the list.
                if (mathNode != optimisedNode)
                    m_mathNodeList[site] = optimisedNode;

                if (!(optimisedNode is ConstNode))
                    allConstants = false;
            }

            // If all children are const we can evaluate this nary node.
            if (allConstants)
            {
                // All operands are constant, so the subtree is run once with a fresh evaluator and
                // replaced by its single result. No channel callback is needed because every child
                // is a ConstNode.
                Stack<double> evalStack = new Stack<double>(128);
                MathEvaluator evaluator = new MathEvaluator();

                evaluator.Prepare(this, null, null);
                evaluator.Evaluate(ref evalStack);

                returnNode = new ConstNode(evalStack.Peek());
            }
            else if (MathOperator == MathOperator.MultAdd)
            {
                // MultAdd with children {a, b, c} becomes (a * b) + c, which needs at least three
                // children. The first three are then removed from this list because the new nodes
                // now hold them, and the new tree is optimised in turn.
                MathNode multNode = new BinaryNode(m_mathNodeList[0], m_mathNodeList[1], MathOperator.Mult);
                MathNode addNode  = new BinaryNode(multNode, m_mathNodeList[2], MathOperator.Plus);

                m_mathNodeList.RemoveRange(0, 3);

                returnNode = addNode.Optimise();
            }
            else if (MathOperator == MathOperator.Pow)
            {
                // Pow keeps its exponent as the second child. A constant exponent of exactly 2
                // becomes Dup then Mult when the options allow duplicate operators, so the base is
                // computed once. For base 3, Dup leaves 3 twice and Mult gives 9.
                ConstNode exponent = (m_mathNodeList[1] is ConstNode) ? (ConstNode)m_mathNodeList[1] : null;

                if (exponent?.Value == 2.0 && PcodeOptions.Optimizations.HasFlag(PcodeOptimizations.AllowDuplicateOperator))
                {
                    MathNode dupNode = new UnaryNode(m_mathNodeList[0], MathOperator.Dup);

                    returnNode = new UnaryNode(dupNode, MathOperator.Mult);
                }
            }

            return returnNode;
        }

        public override void CollapseNode(ref LinkedList<MathNode> list, LinkedListNode<MathNode> position)
        {
        }

        #endregion

        #region Internal methods

        internal override void Render(StringBuilder output, int depth)
        {
            // Writes one tab per depth level and the opcode, then renders each child one level
            // deeper.
            output.Append('\t', depth);
            output.AppendLine(MathOperator.ToString());

            foreach (MathNode node in m_mathNodeList)
            {
                node.Render(output, depth + 1);
            }
        }

        #endregion
    }
}
