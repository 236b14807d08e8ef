using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace DordaVio.Calibration
{
    /// <summary>
    /// This is the callback state for one record's optimisation. CheckUsage has to traverse the
    /// whole tree before Replace uses the counts it collected.
    /// </summary>
    public class RegisterAndChannelUseHelper
    {
        #region Construction

        public RegisterAndChannelUseHelper(Dictionary<string, PcodeRecord> pcodeRecords, PcodeRecord pcode)
        {
            m_pcodeRecords = pcodeRecords;
            m_pcode = pcode;
        }

        #endregion

        #region Interface

        public MathNode CheckUsage(MathNode node)
        {
            if (node is ChannelNode)
            {
                //
                // Get the channel name
                ChannelNode channel = (ChannelNode)node;

                //
                // Find and optimise the channel pcode record
                PcodeRecord channelRecord = null;
                // A dependent channel is counted only when it has a record and its own
                // optimisation leaves no unreplaced registers. This call optimises other records
                // recursively.
                if ((m_pcodeRecords != null) && m_pcodeRecords.TryGetValue(channel.Name, out channelRecord) &&
                    (channelRecord != null) && !channelRecord.Optimise(m_pcodeRecords))
                {
                    //
                    // Now count the channel uses, so that the channel can be replaced with its math node should
                    // it only be used once in the expression
                    int channelRefs = 0;
                    m_channelUses.TryGetValue(channel.Name, out channelRefs);
                    channelRefs++;
                    m_channelUses[channel.Name] = channelRefs;
                }
            }
            else if (((int)node.MathOperator >= (int)MathOperator.PushY) &&
                ((int)node.MathOperator <= (int)MathOperator.PopA6))
            {
                //
                // make operator relative
                int index = (int)node.MathOperator - (int)MathOperator.PushY;

                //
                // determine whether push or pop
                if ((index % 2) == 0)
                {
                    //
                    // not a load, count the number of reads
                    index /= 2;

                    // cannot replace if a previous read or a load has not occured
                    if ((m_nReads[index] > 0) || (m_registerLoads[index] == null))
                    {
                        // Replacement is abandoned when a register is read more than once or read
                        // before any load.
                        m_replaceRegisters = false;
                    }

                    //
                    // count up reads
                    m_nReads[index]++;
                    m_registersUsed = true;
                }
                else
                {
                    //
                    // is a load operation
                    index = index / 2;

                    //
                    // store the load mathnode
                    m_registerLoads[index] = ((NaryNode)node).MathNodeList[0];

                    //
                    // cannot replace if a previous read
                    if (m_nReads[index] > 0) { m_replaceRegisters = false; }

                    //
                    // count up loads
                    m_nLoads[index]++;
                }

                // This repeats the flag set on the read path, so loads also mark the registers as
                // used.
                m_registersUsed = true;
            }

            return node;
        }

        public MathNode Replace(MathNode node)
        {
            //
            // Replace the channel node with a reference to whatever it is that is stored, i.e. raw input if
            // it is a recording channel, etc
            if (node is ChannelNode)
            {
                //
                // Find the channel name
                ChannelNode channel = (ChannelNode)node;

                //
                // Find how many times it occurs in the expression
                int occurances;
                PcodeRecord rec;
                // A channel is inlined only if its record's expression is a constant or it appears
                // exactly once here. This avoids evaluating the same expression more than once.
                if (m_channelUses.TryGetValue(channel.Name, out occurances) && 
                    m_pcodeRecords.TryGetValue(channel.Name, out rec) &&
                    (rec != null) && ((rec.MathNode is ConstNode) || (occurances == 1)))
                {
                    //
                    // Replace the key input tag in the base record if needed
                    if (channel.Name == m_pcode.KeyInputTag)
                    {
                        // When the inlined channel was the key input, the key is moved to that
                        // channel's own key input so that triggering still follows a real input.
                        m_pcode.KeyInputTag = rec.KeyInputTag;
                    }

                    //
                    // OK, we only want to replace if there is a single occurance of this channel in
                    // the expression tree
                    node = DuplicateNode(rec.MathNode) ?? node;
                }
            }
            else if (((int)node.MathOperator >= (int)MathOperator.PushY) &&
                ((int)node.MathOperator <= (int)MathOperator.PopA6))
            {
                //
                // This node is a register load or read
                if (m_replaceRegisters)
                {
                    //
                    // Which type of register
                    int nRegister = ((int)node.MathOperator - (int)MathOperator.PushY);

                    //
                    // Is it a push or a pop?
                    bool isPush = ((nRegister % 2) != 0);

                    //
                    // Make it register relative
                    nRegister /= 2;

                    //
                    // Replace it if we have a load and matching read
                    if (m_registerLoads[nRegister] != null)
                    {
                        if (isPush)
                        {
                            //
                            // Replace this with a zero since we are going to remove the load too
                            node = new ConstNode(0);
                        }
                        else
                        {
                            node = m_registerLoads[nRegister];

                            //
                            // It's ok to remove the load since we have replaced all the references to it
                            m_registerLoads[nRegister] = null;
                        }
                    }
                }
            }
            else if (node.MathOperator == MathOperator.Seq)
            {
                //
                // Replace this node if it is nested
                BinaryNode seqNode = node as BinaryNode;
                // This drops a sequence whose left side was reduced to a constant, such as a
                // register load that was replaced with zero.
                if ((seqNode != null) && (seqNode.Left is ConstNode))
                    node = seqNode.Right;
            }

            return node;
        }

        private MathNode DuplicateNode(MathNode source)
        {
            //
            // initialise and prepare a typed serializer
            //
            MathNode newNode = null;
            // The copy is made by an XML round trip. Any serialization failure returns null, and
            // Replace then keeps the channel node.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MathNode));
                MemoryStream writeStream = new MemoryStream();

                //
                // serialize it
                serializer.Serialize(writeStream, source);
                // The stream has to be rewound to the start before it can be deserialized.
                writeStream.Position = 0;
                newNode = (MathNode)serializer.Deserialize(writeStream);
            }
            catch
            {
            }

            return newNode;
        }

 
        #endregion

        #region Helpers

        /// <summary>
        /// Gets a value indicating whether registers were used by the callback.
        /// </summary>
        /// <value><c>true</c> if registers were used; otherwise, <c>false</c>.</value>
        public bool RegistersUsed
        {
            get { return m_registersUsed; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether registers can be replaced by their
        /// expression trees.
        /// </summary>
        /// <value>
        /// <c>true</c> if registers are replaced; otherwise, <c>false</c>.
        /// </value>
        public bool ReplaceRegisters
        {
            get { return m_replaceRegisters; }
            set { m_replaceRegisters = value; }
        }

        #endregion

        #region Data Members
        // track whether registers were used by the callback
        private bool m_registersUsed = false;

        // dictionary of other channel pcoderecords
        private Dictionary<string, PcodeRecord> m_pcodeRecords;

        // record of the pcode containing these registers
        private PcodeRecord m_pcode;

        // track register loads in the math node, there is a maximum of 7 registers
        private MathNode[] m_registerLoads = new MathNode[7];

        // track register access
        private int[] m_nReads = new int[7];
        /// <summary>
        /// Seven slots cover register Y and A1 to A6, which matches the range of the operator enum.
        /// </summary>
        private int[] m_nLoads = new int[7];

        // flag whether a register with multiple pops and pushes can be replaced with its math
        private bool m_replaceRegisters = true;

        // track how many times a channel is referenced within a math node
        private Dictionary<string, int> m_channelUses = new Dictionary<string, int>();

        #endregion

    }
}
