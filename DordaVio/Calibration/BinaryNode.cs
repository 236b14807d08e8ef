/*
 * Represents a two-operand operation in an expression tree and rewrites it into simpler forms.
 * While parsing, CollapseNode takes the entries on either side in a linked list of nodes as its
 * operands. Optimise simplifies the children bottom-up before trying this node's own rules.
 * Several rules change child ConstNode values and this node's operator in place, so a rewritten
 * subtree reuses objects from the tree it came from.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "BinaryNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName = "BinaryNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [DebuggerDisplay("BinaryNode: {Left} {MathOperator} {Right}")]
    public class BinaryNode : MathNode
    {
        MathNode m_left;

        MathNode m_right;

        public BinaryNode()
        {
        }

        public BinaryNode(MathNode left, MathNode right, MathOperator op)
            : base(op)
        {
            m_left = left;
            m_right = right;
        }

        public override void Dispose()
        {
            m_left = null;
            m_right = null;
            base.Dispose();
        }

        /// <summary>
        /// Children are appended before the base call for this node. For the sequence operator the
        /// left operand goes first; for every other operator the right operand is flattened before
        /// the left.
        /// </summary>
        public override void Flatten(ref List<MathNode> operatorList)
        {
            if (MathOperator == MathOperator.Seq)
            {
                m_left.Flatten(ref operatorList);
                m_right.Flatten(ref operatorList);
            }
            else
            {
                m_right.Flatten(ref operatorList);
                m_left.Flatten(ref operatorList);
            }
            base.Flatten(ref operatorList);
        }

        /// <summary>
        /// Walks the left subtree, then the right, and keeps any replacement node either walk
        /// returns. This node goes to the base only after both subtrees are done.
        /// </summary>
        public override MathNode Traverse(TraverseNodeCallbackDelegate treeCallback)
        {
            var newNode = m_left.Traverse(treeCallback);
            if (newNode != m_left)
            {
                m_left = newNode;
            }

            newNode = m_right.Traverse(treeCallback);
            if (newNode != m_right)
            {
                m_right = newNode;
            }

            return base.Traverse(treeCallback);
        }

        public override MathNode Optimise()
        {
            MathNode newNode = m_left.Optimise();
            if (newNode != m_left)
            {
                m_left = newNode;
            }

            newNode = m_right.Optimise();
            if (newNode != m_right)

            {
                m_right = newNode;
            }
            // The rules are tried in order, the first non-null result wins, and otherwise the node
            // itself is kept. MathOperator is read again before each rule, so a rule that changes
            // the operator and returns null passes the node on. For example, x / 4 becomes x *
            // 0.25 in OptimiseDiv and OptimiseMult then swaps it to 0.25 * x in the same pass.
            return OptimiseConst() ?? (MathOperator == MathOperator.Minus ? OptimiseMinus() : null) ?? (MathOperator == MathOperator.Plus ? OptimisePlus() : null) ?? (MathOperator == MathOperator.Div ? OptimiseDiv() : null) ?? (MathOperator == MathOperator.Mult ? OptimiseMult() : null) ?? (MathOperator == MathOperator.Aand ? OptimiseAand() : null) ?? this;
        }

        /// <summary>
        /// Folds a node whose operands are both constants by running the evaluator on this node
        /// alone and keeping the value on top of the stack: 2 * 3 becomes a ConstNode of 6.
        /// </summary>
        MathNode OptimiseConst()
        {
            MathNode newNode = null;
            if (m_left is ConstNode && m_right is ConstNode)
            {
                // we can evaluate now!
                var operandStack = new Stack<double>(128);
                var evaluator = new MathEvaluator();
                evaluator.Prepare(this, null, null);
                evaluator.Evaluate(ref operandStack);
                newNode = new ConstNode(operandStack.Peek());
            }
            return newNode;
        }

        /// <summary>
        /// Turns x - 3 into -3 + x, negating the existing constant in place, and returns null so
        /// the plus rules still run. A channel minus a channel of the same name becomes 0.
        /// </summary>
        MathNode OptimiseMinus()
        {
            MathNode newNode = null;
            if (m_right is ConstNode constR)
            {
                constR.Value *= -1.0;
                m_right = m_left;
                m_left = constR;
                MathOperator = MathOperator.Plus;
            }
            else if (m_left is ChannelNode leftChannel)
            {
                if (m_right is ChannelNode rightChannel && leftChannel.Name == rightChannel.Name)
                {
                    newNode = new ConstNode(0);
                }
            }
            return newNode;
        }

        /// <summary>
        /// Moves a constant to the left, then drops an added zero (0 + x gives x) or merges with a
        /// right-hand sum that starts with a constant: 2 + (3 + x) returns the inner node, now 5 +
        /// x.
        /// </summary>
        MathNode OptimisePlus()
        {
            MathNode newNode = null;
            if (m_right is ConstNode)
            {
                var t = m_left;
                m_left = m_right;
                m_right = t;
            }
            if (m_left is ConstNode constL)
            {
                var v = constL.Value;
                if (v == 0.0)
                    newNode = m_right;
                else if (m_right.MathOperator == MathOperator.Plus && m_right is BinaryNode binaryR)
                {
                    if (binaryR.Left is ConstNode constR)
                    {
                        constR.Value += v;
                        newNode = m_right;
                    }
                }
            }
            return newNode;
        }

        /// <summary>
        /// Rewrites division by a constant as multiplication by its reciprocal, in place; a
        /// constant 0 divisor gives an infinite factor under double arithmetic. Always returns
        /// null, so the multiply rules come next.
        /// </summary>
        MathNode OptimiseDiv()
        {
            if (m_right is ConstNode constR)
            {
                constR.Value = 1.0 / constR.Value;
                MathOperator = MathOperator.Mult;
            }
            return null;
        }

        /// <summary>
        /// After moving a constant left, 0 * x gives 0 and 1 * x gives x. c * (d * y) folds into
        /// the inner node, and 2 * (1 + 3 * y) becomes 2 + 6 * y by scaling both inner constants.
        /// </summary>
        MathNode OptimiseMult()
        {
            MathNode newNode = null;
            if (m_right is ConstNode)
            {
                var t = m_left;
                m_left = m_right;
                m_right = t;
            }
            if (m_left is ConstNode constL)
            {
                var v = constL.Value;
                if (v == 0.0)
                {
                    newNode = new ConstNode(v);
                }
                else if (v == 1.0)
                {
                    newNode = m_right;
                }
                else if (m_right.MathOperator == MathOperator.Mult && m_right is BinaryNode binaryR)
                {
                    if (binaryR.Left is ConstNode constR)
                    {
                        constR.Value *= v;
                        newNode = m_right;
                    }
                }
                else if (m_right.MathOperator == MathOperator.Plus && m_right is BinaryNode plus)
                {
                    if (plus.Left is ConstNode p && plus.Right.MathOperator == MathOperator.Mult)
                    {
                        if (plus.Right is BinaryNode binary)
                        {
                            if (binary.Left is ConstNode lConst)
                            {
                                lConst.Value *= v;
                                p.Value *= v;
                                newNode = plus;
                            }
                        }
                    }
                }
            }
            return newNode;
        }

        /// <summary>
        /// A bitwise and with a constant 0 on either side yields 0 whatever the other operand is.
        /// </summary>
        MathNode OptimiseAand()
        {
            MathNode newNode = null;
            if (m_right is ConstNode constR && constR.Value == 0.0)
            {
                newNode = new ConstNode(0);
            }
            else if (m_left is ConstNode constL && constL.Value == 0.0)
            {
                newNode = new ConstNode(0);
            }
            return newNode;
        }

        /// <summary>
        /// The sequence operator reports 0 for both counts; every other operator reports off 2 and
        /// on 1.
        /// </summary>
        public override void StackUsage(ref int off, ref int on)
        {
            if (MathOperator == MathOperator.Seq)
            {
                off = 0;
                on = 0;
            }
            else
            {
                off = 2;
                on = 1;
            }
        }

        /// <summary>
        /// The next list entry becomes the right operand and the previous entry the left; each is
        /// removed from the list, and the span widens to cover both. Unless the operator is a
        /// sequence, both entries must have a value. A missing neighbour or an entry without a
        /// value raises a ParseException, and the right side is checked first.
        /// </summary>
        public override void CollapseNode(ref LinkedList<MathNode> list, LinkedListNode<MathNode> position)
        {
            var nextPos = position.Next ?? throw new ParseException(this, "No right operator");
            var rightNode = nextPos.Value;
            if (rightNode.HasValue || MathOperator == MathOperator.Seq)
            {
                m_right = rightNode;
                list.Remove(nextPos);

                // the end is determined by the right hand node.
                EndPos = rightNode.EndPos;
                var prevPos = position.Previous ?? throw new ParseException(this, "No left operator");
                var leftNode = prevPos.Value;
                if (leftNode.HasValue || MathOperator == MathOperator.Seq)
                {
                    m_left = leftNode;
                    list.Remove(prevPos);

                    // the location is determined by the leftmost node
                    StartPos = leftNode.StartPos;
                }
                else
                {
                    throw new ParseException(leftNode, "Invalid left operator");
                }
            }
            else
            {
                throw new ParseException(rightNode, "Invalid right operator");
            }
        }

        [XmlElement("leftNode", typeof(MathNode))]
        public MathNode Left
        {
            get
            {
                return m_left;
            }
            set
            {
                m_left = value;
            }
        }

        [XmlElement("rightNode", typeof(MathNode))]
        public MathNode Right
        {
            get
            {
                return m_right;
            }
            set
            {
                m_right = value;
            }
        }

        /// <summary>
        /// True only once both operands are attached, which is what lets an enclosing operator's
        /// CollapseNode accept this node.
        /// </summary>
        [XmlIgnore]
        public override bool HasValue
        {
            get
            {
                return m_left != null && m_right != null;
            }
        }

        /// <summary>
        /// Writes the left operand one level deeper, then the operator at this depth, then the
        /// right operand; a missing child is skipped.
        /// </summary>
        internal override void Render(StringBuilder output, int depth)
        {
            if (Left != null)
            {
                Left.Render(output, depth + 1);
            }
            output.Append('\t', depth); output.AppendLine(MathOperator.ToString());
            if (Right != null)
            {
                Right.Render(output, depth + 1);
            }
        }
    }
}
