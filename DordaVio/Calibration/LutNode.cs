/*
 * Applies a lookup table to its child inputs and, during optimisation, replaces simple
 * single-input tables with cheaper nodes. Optimise runs the NaryNode child optimisation first. It
 * then turns a two-point extrapolating table into a linear expression, and a table whose outputs
 * are all equal into a constant. Evaluation itself happens in MathEvaluator, which reads the Lut
 * held here.
 */
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Diagnostics;

namespace DordaVio.Calibration
{
    [XmlType(TypeName = "LutNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName = "LutNode", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [DebuggerDisplay("LUT: {Name}")]
    public class LutNode : NaryNode
    {
        #region Private fields

        private string m_name;
        private Lut m_lut;

        #endregion

        #region Public fields

        [XmlAttribute("name")]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [XmlElement("lut", typeof(Lut))]
        public Lut Lut
        {
            get { return m_lut; }
            set { m_lut = value; }
        }

        #endregion

        #region Constructor / destructor

        public LutNode()
            : base()
        {
            // Fixes the opcode so that MathEvaluator dispatches this node to its Lut case.
            MathOperator = MathOperator.Lut;
        }

        public override void Dispose()
        {
            m_lut = null;

            base.Dispose();
        }

        #endregion

        #region Public methods

        public override MathNode Optimise()
        {
            // Only the side effect of replacing children with their optimised forms is kept here;
            // the node the base returns is not used.
            base.Optimise();

            if (m_lut.Indices.Count == 1)
            {
                LutIndex lutIndex = m_lut.Indices[0];

                // Pull off some of the simpler optimizations.
                if (lutIndex.InterpolationType == InterpolationType.Extrapolate)
                {
                    // Linear input LUT's can be just folded into values.
                    if (lutIndex.Sites == 2)
                    {
                        // Two breakpoints with extrapolation form a straight line. For inputs {0,
                        // 10} and outputs {5, 25}, scale is 20 / 10 = 2 and offset is 5 - 2 * 0 =
                        // 5, so input 4 becomes 5 + 2 * 4 = 13.
                        double scale = (m_lut.Values[1] - m_lut.Values[0]) / (lutIndex.Values[1] - lutIndex.Values[0]);
                        double offset = m_lut.Values[0] - scale * lutIndex.Values[0];

                        MathNode childNode = MathNodeList[0];

                        // A zero slope is replaced by offset, which then equals out0.
                        if (scale == 0.0)
                            return new ConstNode(offset);

                        // A line with unit slope and zero offset passes the input through
                        // unchanged, so the child replaces this node.
                        if ((scale == 1.0) && (offset == 0.0))
                            return childNode;

                        return new BinaryNode(new ConstNode(offset), new BinaryNode(new ConstNode(scale), childNode, MathOperator.Mult), MathOperator.Plus);
                    }
                }
                else if (lutIndex.Sites > 0)
                {
                    // Only non-extrapolating tables reach here. If every output equals the first,
                    // the input has no effect and a constant replaces the table.
                    double firstValue = m_lut.Values[0];
                    bool allSame = true;

                    // If the entire LUT is the same value replace it with that value.
                    for (int site = 1; site < m_lut.Values.Length; site++)
                    {
                        if (firstValue != m_lut.Values[site])
                            allSame = false;
                    }

                    if (allSame)
                        return new ConstNode(firstValue);
                }
            }

            return this;
        }

        public override void CollapseNode(ref LinkedList<MathNode> list, LinkedListNode<MathNode> position)
        {
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Writes one tab per depth level, the opcode and the table name, then renders each child
        /// one level deeper.
        /// </summary>
        internal override void Render(StringBuilder output, int depth)
        {
            output.Append('\t', depth);
            output.AppendLine(MathOperator.ToString() + " " + Name);

            foreach (MathNode node in MathNodeList)
            {
                node.Render(output, depth + 1);
            }
        }

        #endregion
    }
}
