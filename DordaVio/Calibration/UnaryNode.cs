using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Diagnostics;

namespace DordaVio.Calibration
{
    /// <summary>
    /// This nodes handles unary operators.
    /// </summary>
    [XmlType(TypeName = "UnaryNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName = "UnaryNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [DebuggerDisplay("Unary: {Child}")]
    public class UnaryNode : MathNode
    {
        /// <summary>
        /// Default constructor to ensure proper serialization suppor
        /// </summary>
        public UnaryNode() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnaryNode"/> class.
        /// </summary>
        /// <param name="child">The child node.</param>
        /// <param name="op">The MathOperator operator.</param>
        public UnaryNode(MathNode child, MathOperator op)
            : base(op)
        {
            m_child = child;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources associated with this node
        /// </summary>
        public override void Dispose()
        {
            m_child = null;

            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Evaluatesuus the stack of the sub structure and determines required stack space offsets
        /// </summary>
        /// <param name="off">Required off stack space</param>
        /// <param name="on">Required on stack space</param>
        public override void StackUsage(ref int off, ref int on)
        {
            // Operators not listed here leave off and on at whatever values the caller passed in.
            switch (MathOperator)
            {
                case MathOperator.Anot:
                case MathOperator.Lnot:
                case MathOperator.Neg:
                    //
                    // Push a, pop a, a, push result
                    off = 1; on = 1;
                    break;
                case MathOperator.Dup:
                    //
                    // Push a, push a, dup takes
                    off = 1; on = 2;
                    break;
                case MathOperator.Mult:
                    //
                    // Push a, pop a, gives off = 2, on = 1
                    off = 2; on = 1;
                    break;
            }
        }

        /// <summary>
        /// Flattens the sub tree into an orderd operator list.
        /// </summary>
        public override void Flatten(ref List<MathNode> operatorList)
        {
            // The child is placed before this operator, which gives postfix order for stack
            // evaluation.
            m_child.Flatten(ref operatorList);
            base.Flatten(ref operatorList);
        }

	    /// <summary>
	    /// Traverses the tree, executing the delegate callback for each node
	    /// </summary>
        public override MathNode Traverse(TraverseNodeCallbackDelegate treeCallback)
        {
		    //
		    // Traverse the children
		    MathNode optimisation = m_child.Traverse(treeCallback);
            if (optimisation != m_child)
            {
                m_child = optimisation;
            }

            // Children are visited before this node, so the callback sees a subtree that has
            // already been replaced.
            return base.Traverse(treeCallback);
	    }
	
	    /// <summary>
	    /// Collapses this node into a single value
        /// </summary>
        public override MathNode Optimise()
        {
            MathNode optimisation = m_child.Optimise();
            if (optimisation != m_child)
            {
                m_child = optimisation;
            }

            // With a constant operand, the node is folded by evaluating it once with no init node
            // and no channel hookup. For example, Neg of 3 becomes the constant -3.
            if (m_child is ConstNode)
            {
                Stack<double> stack = new Stack<double>(128);
                MathEvaluator eval = new MathEvaluator();
                eval.Prepare(this, null, null);
                eval.Evaluate(ref stack);
                return new ConstNode(stack.Peek());
            }
            return this;
        }   

        /// <summary>
        /// Combines nodes within lists based on their implemented evaluation abilities
        /// </summary>
        /// <param name="list">MathNode list</param>
        /// <param name="position">The position of this node int he list</param>
        public override void CollapseNode(ref LinkedList<MathNode> list, LinkedListNode<MathNode> position)
        {
            // While parsing, a prefix unary takes the next list entry as its operand and removes
            // that entry. Its span is extended to cover the operand.
            LinkedListNode<MathNode> right = position.Next;
            if (right == null)
            { 
                throw new ParseException(this, "No right operator");
            }

            MathNode next = right.Value;
            if (!next.HasValue)
            {
                throw new ParseException(next, "Invalid right operator");
            }

            m_child = next;
            EndPos = next.EndPos;

            list.Remove(right);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the sub expression of this node.
        /// </summary>
        /// <value>The child.</value>
        [XmlElement("child", typeof(MathNode))]
        public MathNode Child
        { 
            get { return m_child; }
            set { m_child = value; }
        }

        /// <summary>
        /// Determines whether this node has a value.
        /// </summary>
        [XmlIgnore]
        public override bool HasValue
        {
            get
            {
                // This has a value only after an operand has been attached.
                return m_child != null;
            }
        }

        #endregion

        internal override void Render(StringBuilder output, int depth)
        {
            output.Append('\t', depth);
            output.AppendLine(MathOperator.ToString());
            if (Child != null)
            {
                Child.Render(output, depth + 1);
            }
        }

        #region Data Members

        private MathNode m_child;

        #endregion
    }
}
