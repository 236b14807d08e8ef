using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DordaVio.Calibration
{
    /// <summary>
    /// Handles the calibration of recording or input/output channels.
    /// </summary>
    [XmlType(TypeName = "PcodeRecord", Namespace = "http://schemas.calibration.example/math/v1.0")]
    [XmlRoot(ElementName = "PcodeRecord", Namespace = "http://schemas.calibration.example/math/v1.0")]
    public class PcodeRecord : IDisposable
    {
        /// <summary>
        /// Default constructor to ensure proper serialization support
        /// </summary>
        public PcodeRecord()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcodeRecord"/> class.
        /// </summary>
        /// <param name="keyInput">The key input.</param>
        /// <param name="initNode">The init node.</param>
        /// <param name="mathNode">The math node.</param>
        public PcodeRecord(string keyInput, MathNode initNode, MathNode mathNode)
        {
            m_keyInputTag = keyInput;
            m_initNode = initNode;
            m_mathNode = mathNode;
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_mathEval != null)
            {
                m_mathEval.Dispose();
                m_mathEval = null;
            }
            m_initNode = null;
            m_mathNode = null;
        }

        #endregion

        /// <summary>
        /// Gets all direct dependencies for the current math node.
        /// Note dependencies may be recursive, in which case the next level pcode must also be checked,
        /// this method just returns direct children.
        /// </summary>
        public void GetDependencies(ref StringCollection dependencyNames)
        {
            if (m_mathNode != null)
            {
                StringCollection refs = new StringCollection();
                List<MathNode> list = new List<MathNode>();
                m_mathNode.Flatten(ref list);
                foreach (MathNode node in list)
                {
                    if (node is ChannelNode)
                    {
                        string name = ((ChannelNode)node).Name;
                        if (!refs.Contains(name))
                        {
                            dependencyNames.Add(name);
                            refs.Add(name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any evaluator from an earlier call is disposed and rebuilt, so Prepare can be called
        /// again after the expression, the offset or the init node changes.
        /// </summary>
        public void Prepare(HookupChannelDelegate hookupChannel)
        {
            //
            // add any zero offset
            MathNode evalNode = m_zeroOffset != 0
                ? new BinaryNode(m_mathNode, new ConstNode(m_zeroOffset), MathOperator.Plus)
                : m_mathNode;

            //
            // prepare the node for evaluation
            if (m_mathEval != null)
            {
                m_mathEval.Dispose();
                m_mathEval = null;
            }
            m_mathEval = new MathEvaluator();
            m_mathEval.Prepare(evalNode, m_initNode, hookupChannel);

            //
            // find the lut and count size
            foreach (MathNode node in m_mathEval.OpList)
            {
                if (node is LutNode)
                {
                    LutNode lutNode = (LutNode)node;
                    // Existing entries are kept, so a distance already stored for a table is not
                    // reset when the record is prepared again.
                    if (!m_lutMap.ContainsKey(lutNode.Lut)) { m_lutMap[lutNode.Lut] = 0; }
                    // Every table reached through the operator list gets its size recalculated,
                    // even when it was already in the map.
                    lutNode.Lut.CalcArraySize();
                }
            }
        }

        /// <summary>
        /// Calculates the result of the calibration.
        /// </summary>
        public bool Evaluate(ref Stack<double> stack)
        {
            // This is only valid after Prepare, because the evaluator is null until then.
            return m_mathEval.Evaluate(ref stack);
        }

        /// <summary>
        /// Optimises the pcode for the input parameters.
        /// </summary>
        /// <param name="pcodeRecords">Dictionary of other pcode records to use fo optimisation. Optional, can be null.</param>
        /// <returns>If true, optimisation has replaced any registers with expressions, otherwise false</returns>
        public bool Optimise(Dictionary<string, PcodeRecord> pcodeRecords)
        {
            // The record is optimised only once; any property setter clears the flag so the work
            // runs again.
            if (!m_isOptimised)
            {
                //
                // Due to optimisation we need to handle any placement of the zero offset
                if (m_zeroOffset != 0)
                {
                    // The offset is folded into the tree and then set to zero, so Prepare does not
                    // add it a second time.
                    m_mathNode = new BinaryNode(m_mathNode, new ConstNode(m_zeroOffset), MathOperator.Plus);
                    m_zeroOffset = 0;
                }

                //
                // Try to replace any register constructs with the mathnode they point to
                CheckRegisters(pcodeRecords);

                //
                // And then optimise
                MathNode optimisation = m_mathNode.Optimise();
                // Optimise can return a new root, for example a constant, so the field is updated
                // only when the root has changed.
                if (optimisation != m_mathNode)
                {
                    m_mathNode = optimisation;
                }

                //
                // For now only call optimise once since this is a destructive process
                m_isOptimised = true;
            }

            // This is true when registers were found but could not be replaced by their loaded
            // expressions.
            return m_containsRegisters;
        }

        /// <summary>
        /// Two passes over the tree. The first pass counts channel and register use. The second
        /// pass inlines channels and registers where that count allows it.
        /// </summary>
        protected void CheckRegisters(Dictionary<string, PcodeRecord> pcodeRecords)
        {
            //
            // Setup a helper that checks what the register use
            RegisterAndChannelUseHelper useHelper = new RegisterAndChannelUseHelper(pcodeRecords, this);

            //
            // Run the callback over the node
            m_mathNode.Traverse(new TraverseNodeCallbackDelegate(useHelper.CheckUsage));

            //
            // Check replacement settings
            m_containsRegisters = useHelper.RegistersUsed && !useHelper.ReplaceRegisters;
            // Replacement only goes ahead when registers are present and every read was preceded
            // by exactly one load.
            useHelper.ReplaceRegisters = useHelper.RegistersUsed && useHelper.ReplaceRegisters;

            //
            // Replace channels with their mathnodes if not referenced elsewhere in the sub expression
            MathNode newMathNode = m_mathNode.Traverse(new TraverseNodeCallbackDelegate(useHelper.Replace));

            //
            // Reset the base node to the top of the tree if it has changed
            if (newMathNode != m_mathNode)
            {
                m_mathNode = newMathNode;
            }
        }

        #region Properties

        /// <summary>
        /// Gets or sets the collection of values for the general purpose calculation registers.
        /// </summary>
        /// <value>Strongly typed double array</value>
        [XmlAttribute("registerValues")]
        public double[] RegisterValues
        {
            get { return m_registerValues; }
            set { m_registerValues = value; m_isOptimised = false; }
        }

        /// <summary>
        /// Gets or sets the collection of the distance to move back in evaluation stack to find the LUT array head.
        /// </summary>
        /// <value>The lut map.</value>
        [XmlIgnore]
        public Dictionary<Lut, int> LutMap
        { 
            get { return m_lutMap; }
            set { m_lutMap = value; m_isOptimised = false; }
        }

        /// <summary>
        /// Gets or sets the initialisation member of the calibration.
        /// </summary>
        /// <value>The init node.</value>
        [XmlElement("initNode", typeof(MathNode))]
        public MathNode InitNode
        { 
            get { return m_initNode; }
            set { m_initNode = value; m_isOptimised = false; }
        }

        /// <summary>
        /// Gets or sets the math node.
        /// </summary>
        /// <value>The math node.</value>
        [XmlElement("mathNode", typeof(MathNode))]
        public MathNode MathNode
        { 
            get { return m_mathNode; }
            set { m_mathNode = value; m_isOptimised = false; }
        }

        /// <summary>
        /// Gets or sets the zero offset.
        /// </summary>
        /// <value>The zero offset.</value>
        [XmlAttribute("zeroOffset")]
        public double ZeroOffset
        { 
            get { return m_zeroOffset; }
            set { m_zeroOffset = value; m_isOptimised = false; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this record is set on a fixed interval
        /// or reactively to another channel.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this record is fixed interval; otherwise, set by input channels updates.
        /// </value>
        [XmlAttribute("fixedInterval")]
        public bool IsFixedInterval
        { 
            get { return m_fixedInterval; }
            set { m_fixedInterval = value; m_isOptimised = false; }
        }

        /// <summary>
        /// Gets or sets the key input tag.
        /// </summary>
        /// <value>The key input tag, by default the first channel the math node depends on.</value>
        [XmlAttribute("keyInputTag")]
        public string KeyInputTag
        {
            get
            {
                // For reactive records with no tag, the tag defaults to the first channel
                // dependency and is cached. If there are no dependencies it becomes an empty
                // string, which keeps it empty for later calls too.
                if (!m_fixedInterval && String.IsNullOrEmpty(m_keyInputTag))
                {
                    StringCollection names = new StringCollection();
                    GetDependencies(ref names);
                    m_keyInputTag = names.Count > 0 ? names[0] : "";
                }
                return m_keyInputTag;
            }
            set { m_keyInputTag = value; m_isOptimised = false; }
        }

        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        [XmlAttribute("interval")]
        public long Interval
        {
            get { return m_interval; }
            set { m_interval = value; m_isOptimised = false; }
        }

        #endregion

        #region Data Members
        // whether the output is on a fixed clock or reactive to other channels
        private bool m_fixedInterval = false;

        // the math operation to perform on the calibration
        private MathNode m_mathNode = null;

        // any initialisation for this calibration
        private MathNode m_initNode = null;

        // the zero offset value
        private double m_zeroOffset = 0;

        // the nodes of lut arrays and the distance to the lut array head
        private Dictionary<Lut, int> m_lutMap = new Dictionary<Lut, int>();

        // the actual math evaluator
        private MathEvaluator m_mathEval = null;

        // this records the name of the keyinput tag
        private string m_keyInputTag = "";

        // the set interval for fixed interval events
        private long m_interval = 10000000L;

        // pcode register values
        private double[] m_registerValues = new double[7];

        // whether there is still register pcode to process
        private bool m_containsRegisters = false;

        // whether the pcode has been optimised
        private bool m_isOptimised = false;  

        #endregion
    }
}
