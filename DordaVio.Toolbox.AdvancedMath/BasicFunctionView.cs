/*
 * Lets the user edit one of three lists of math descriptions (channels, events or metrics, chosen
 * by the view type) and then push the edited list back to the shared manager. The constructor
 * copies the manager's descriptions into a working list and shows one tree node per entry, and
 * picking a node calls Display. Display makes that entry current and fills the name box, the
 * function combo and the property grid. Pending name and function edits are written back through
 * UpdateCurrentFunction before the selection changes and before adding or copying. The manager's
 * lists change only when Apply is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Crownwood.DotNetMagic.Controls;
using DordaVio.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// View for a Basic Function.
    /// </summary>
    internal partial class BasicFunctionView : UserControl
    {
        /// <summary>
        /// Array the property grid edits; the descriptor's getter and setter delegates index
        /// straight into it, so grid edits change this array.
        /// </summary>
        private object[] m_parameters;
        /// <summary>
        /// Working list in the same order as the tree nodes, because UpdateListView builds the
        /// nodes from it in order. Removal depends on node index matching list index.
        /// </summary>
        private List<MathDescription> m_mathDescriptions;
        /// <summary>
        /// Description shown in the editors. It is null when nothing is selected, several nodes are
        /// selected, or the list was emptied.
        /// </summary>
        private MathDescription m_mathDescription;

        private AdvancedMathManager m_advancedMathManager;
        private Icon m_okIcon;
        private Icon m_errorIcon;
        /// <summary>
        /// Every switch in this class branches on this value to pick the manager collection or the
        /// function lookup.
        /// </summary>
        private BasicViewType m_viewType;

        /// <summary>
        /// BasicFunctionView constructor.
        /// </summary>
        /// <param name="viewType">BasicViewType</param>
        public BasicFunctionView(BasicViewType viewType)
        {
            // Must run first, since every later step uses the designer-created controls.
            InitializeComponent();

            //Truncate MATH function names at 31 chars
            m_basicName.MaxLength = 31;

            m_viewType = viewType;
            m_advancedMathManager = AdvancedMathManager.GetSingleInstance();
            m_mathDescriptions = new List<MathDescription>();

            //Init TreeView
            m_mathDescriptionExplorer.SetTreeControlStyle(TreeControlStyles.List);

            //Get icon resources from assembly
            m_okIcon = new Icon(GetType(), "valid.ico");
            // Both icons are read as manifest resources named relative to this type's namespace.
            m_errorIcon = new Icon(GetType(), "Broken.ico");

            m_mathDescription = null;

            // The order matters: the list must be filled and the icons loaded before
            // UpdateListView, which sets node icons from both.
            PopulateFunctionsCombo();
            PopulateDescriptions();
            UpdateListView();

            // With no entries, UpdateListView has already disabled and cleared the editors, so
            // nothing is shown.
            if (m_mathDescriptionExplorer.Nodes.Count > 0)
            {
                m_mathDescriptionExplorer.SelectedNode = m_mathDescriptionExplorer.Nodes[0];
                Display(m_mathDescriptionExplorer.SelectedNode.Tag as MathDescription);
            }
        }

        private void PopulateFunctionsCombo()
        {
            // Starts as an empty sequence so a view type that matches no case leaves the combo
            // empty.
            IEnumerable<string> functions = Enumerable.Empty<string>();
            switch (m_viewType)
            {
                case BasicViewType.Channels:
                    functions = m_advancedMathManager.ChannelFunctions;
                    break;
                case BasicViewType.Events:
                    functions = m_advancedMathManager.EventFunctions;
                    break;
                case BasicViewType.Metrics:
                    functions = m_advancedMathManager.MetricFunctions;
                    break;
            }

            foreach (string functionName in functions)
            {
                m_basicfunctionNameCombo.Items.Add(functionName);
            }
        }

        private void PopulateDescriptions()
        {
            switch (m_viewType)
            {
                case BasicViewType.Channels:
                    foreach (MathDescription mathDescription in m_advancedMathManager.ChannelMathDescriptions)
                    {
                        // Each entry is a new MathDescription built from the manager's entry, so
                        // the view edits its own objects until Apply replaces the manager's list.
                        m_mathDescriptions.Add(new MathDescription(mathDescription));
                    }
                    break;
                case BasicViewType.Events:
                    foreach (MathDescription mathDescription in m_advancedMathManager.EventMathDescriptions)
                    {
                        m_mathDescriptions.Add(new MathDescription(mathDescription));
                    }
                    break;
                case BasicViewType.Metrics:
                    foreach (MathDescription mathDescription in m_advancedMathManager.MetricMathDescriptions)
                    {
                        m_mathDescriptions.Add(new MathDescription(mathDescription));
                    }
                    break;
            }
        }

        /// <summary>
        /// Read or set the selected math function parameters.
        /// </summary>
        [Browsable(false)]
        public object[] Parameters
        {
            get
            {
                return m_parameters;
            }

            set
            {
                // The setter reads m_mathDescription, so a current description must be set before
                // assigning this property.
                m_parameters = value;

                List<ParameterSummary> parameterSummaries = new List<ParameterSummary>();
                parameterSummaries = m_mathDescription.ParameterSummary;

                if (m_parameters != null && parameterSummaries != null)
                {
                    // The descriptor pairs each parameter summary with the same index in
                    // m_parameters, so summary i shows and edits m_parameters[i].
                    m_basicPropertyGrid.SelectedObject = new ParameterSummaryTypeDescriptor(parameterSummaries.ToArray(),
                        index => m_parameters[index],
                        (index, val) => { m_parameters[index] = val; });

                    //Expand all grid items of GridItemType.Root recursively, break at ConstantWraper level
                    GridItem currentGridItem = m_basicPropertyGrid.SelectedGridItem;
                    // Climbs from the selected item to the root so the search below covers the
                    // whole grid.
                    while (currentGridItem.Parent != null)
                    {
                        currentGridItem = currentGridItem.Parent;
                    }

                    GridItem constWrapGridItem = GetConstWrapGridItem(currentGridItem);

                    ConstantWraper constantWraper = null;
                    // Picks only the first ConstantWraper among the parameters; any others are
                    // ignored.
                    foreach (object parameter in m_mathDescription.Parameters)
                    {
                        constantWraper = parameter as ConstantWraper;
                        if (constantWraper != null)
                        {
                            break;
                        }
                    }

                    // Expands the wrapper's grid item only when the wrapper has an empty constant
                    // name and a constant type other than Value. For example, a named constant or
                    // a plain Value stays collapsed, since ExpandAllProperties is false.
                    if (constantWraper != null && constWrapGridItem != null
                        && constantWraper.ConstantName == ""
                        && constantWraper.Constant != ConstantWraper.ConstantType.Value)
                    {
                        m_basicPropertyGrid.ExpandPropertyGridItems(constWrapGridItem, true);
                    }
                }
                else
                {
                    // Missing parameters or missing summaries leave the grid empty.
                    m_basicPropertyGrid.SelectedObject = null;
                }
            }
        }

        /// <summary>
        /// Update mathDescriptionExplorer listView.
        /// </summary>
        private void UpdateListView()
        {
            // Rebuilds every node from the list, so callers that need a selection afterwards look
            // the node up again with GetNode.
            m_mathDescriptionExplorer.Nodes.Clear();
            foreach (MathDescription mathDescription in m_mathDescriptions)
            {
                Node node = new Node();
                node.Text = mathDescription.Name;
                node.Tag = mathDescription;
                node.Icon = m_okIcon;
                m_mathDescriptionExplorer.Nodes.Add(node);
            }

            SetMathDescriptionStatus();
            SetEditVisibility(m_mathDescriptionExplorer.Nodes.Count > 0);
        }

        /// <summary>
        /// Saves edits to the current entry, creates a new entry with a free default name, makes it
        /// current, and selects its node in the rebuilt tree.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            UpdateCurrentFunction();

            string name = GetDefaultName();
            if (name != null)
            {
                MathDescription mathDescription = new MathDescription(name);
                m_mathDescriptions.Add(mathDescription);
                Display(mathDescription);
                UpdateListView();

                // The old nodes were discarded by UpdateListView, so the new entry's node is found
                // by Equals on its Tag.
                m_mathDescriptionExplorer.SelectedNode = GetNode(m_mathDescription);
                Parameters = m_mathDescription.Parameters;
            }
        }

        private void propertyGridEx1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            m_basicPropertyGrid.Refresh();
        }

        /// <summary>
        /// Tries AdvancedMath0, AdvancedMath1 and so on, and returns the first name that no entry
        /// uses, ignoring case. For example, with entries "advancedmath0" and "AdvancedMath1" it
        /// returns "AdvancedMath2".
        /// </summary>
        private string GetDefaultName()
        {
            const string nameFormat = "AdvancedMath{0}";
            string defaultName = null;
            for (int i = 0; i < Int32.MaxValue; i++)
            {
                bool nameExists = false;
                defaultName = string.Format(nameFormat, i);
                foreach (MathDescription mathDescription in m_mathDescriptions)
                {
                    if (defaultName.ToLower() == mathDescription.Name.ToLower())
                    {
                        nameExists = true;
                        break;
                    }
                }

                if (nameExists == false)
                    break;
            }

            return defaultName;
        }

        /// <summary>
        /// Writes the name box and combo text into the current entry. It does nothing when there is
        /// no single current entry, so multi-selection never overwrites an entry.
        /// </summary>
        private void UpdateCurrentFunction()
        {
            if (m_mathDescription != null)
            {
                m_mathDescription.Name = m_basicName.Text;

                if (m_basicfunctionNameCombo.Text != null)
                {
                    // The function is set again from the combo text on every call, looked up
                    // through GetFunctionDetails for this view type.
                    m_mathDescription.SetFunction(GetFunctionDetails(m_basicfunctionNameCombo.Text));
                }
            }
        }

        private FunctionDetails GetFunctionDetails(string functionName)
        {
            FunctionDetails functionDetails = null;
            switch (m_viewType)
            {
                case BasicViewType.Channels:
                    functionDetails = m_advancedMathManager.GetChannelFunction(functionName);
                    break;
                case BasicViewType.Events:
                    functionDetails = m_advancedMathManager.GetEventFunction(functionName);
                    break;
                case BasicViewType.Metrics:
                    functionDetails = m_advancedMathManager.GetMetricFunction(functionName);
                    break;
            }

            return functionDetails;
        }

        /// <summary>
        /// The add button is not touched, so new entries can still be added when the list is empty.
        /// Disabling also clears the editors so no stale values stay on screen.
        /// </summary>
        private void SetEditVisibility(bool editable)
        {
            m_basicName.Enabled = editable;
            m_basicfunctionNameCombo.Enabled = editable;
            m_basicPropertyGrid.Enabled = editable;
            m_buttonRemove.Enabled = editable;
            m_buttonCopy.Enabled = editable;

            if (editable == false)
            {
                m_basicName.Clear();
                m_basicfunctionNameCombo.Text = "";
                m_basicPropertyGrid.SelectedObject = null;
            }
        }

        /// <summary>
        /// Dropping the current entry on multi-select keeps UpdateCurrentFunction from writing the
        /// blank editors into any description.
        /// </summary>
        private void SetMultipleSelect(bool multiSelect)
        {
            if (multiSelect == true)
            {
                m_mathDescription = null;
            }

            // Acts only when the editors are in the wrong state, enabled while multi-selecting or
            // disabled while single-selecting. Remove and copy stay enabled so they work on every
            // selected node.
            if (m_basicName.Enabled == multiSelect)
            {
                this.m_basicName.Enabled = !multiSelect;
                this.m_basicfunctionNameCombo.Enabled = !multiSelect;
                this.m_basicPropertyGrid.Enabled = !multiSelect;

                if (multiSelect)
                {
                    m_basicName.Clear();
                    m_basicfunctionNameCombo.Text = "";
                    m_basicPropertyGrid.SelectedObject = null;
                }
            }
        }

        /// <summary>
        /// Rejects an empty name or one already used by another node, ignoring case. It cancels so
        /// focus stays in the box and puts back the current entry's name.
        /// </summary>
        private void m_basicName_Validating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(m_basicName.Text) || string.Empty == m_basicName.Text || NameAlreadyExists(m_basicName.Text))
            {
                e.Cancel = true;
                m_basicName.Text = m_mathDescription.Name;
            }
        }

        /// <summary>
        /// Compares against node texts, which follow entry names through Validated and
        /// UpdateListView. The current entry's own node is skipped so keeping its name is allowed.
        /// It returns false when there is no current entry.
        /// </summary>
        private bool NameAlreadyExists(string name)
        {
            bool nameExists = false;
            if (m_mathDescription != null)
            {
                foreach (Node node in m_mathDescriptionExplorer.Nodes)
                {
                    if (!node.Tag.Equals(m_mathDescription))
                    {
                        if (node.Text.ToLower() == name.ToLower())
                        {
                            nameExists = true;
                            break;
                        }
                    }
                }
            }

            return nameExists;
        }

        /// <summary>
        /// Renames the tree node and the entry together so the tree shows the new name at once.
        /// </summary>
        private void m_basicName_Validated(object sender, EventArgs e)
        {
            if (m_mathDescription != null)
            {
                foreach (Node node in m_mathDescriptionExplorer.Nodes)
                {
                    //Node is Current MathDescription
                    if (node.Tag.Equals(m_mathDescription))
                    {
                        node.Text = m_basicName.Text;
                        m_mathDescription.Name = m_basicName.Text;
                        break;
                    }
                }
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            if (m_mathDescriptionExplorer.SelectedNode != null)
            {
                // The message says "item" or "items" by the selection count.
                string plural = m_mathDescriptionExplorer.SelectedNodes.Count > 1 ? "s" : String.Empty;
                string msg = String.Format("You are about to delete the selected item{0}. Deletion cannot be undone. Are you sure?", plural);
                if (MessageBox.Show(msg, "Delete Confirmation", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    int lastIndex = -1;
                    int numOfNodesSelected = 0;
                    int prevIndex = 0;

                    //Get index of last selected node
                    foreach (Node selectedNode in m_mathDescriptionExplorer.SelectedNodes)
                    {
                        lastIndex = lastIndex < selectedNode.Index ? selectedNode.Index : lastIndex;
                    }

                    numOfNodesSelected = m_mathDescriptionExplorer.SelectedNodes.Count;

                    //Remove Selected Functions
                    foreach (Node selectedNode in m_mathDescriptionExplorer.SelectedNodes.Cast<Node>().ToList())
                    {
                        // Each node is removed right after its list entry at the same index. Both
                        // shift together, so list and tree stay aligned as later indexes move
                        // down.
                        m_mathDescriptions.RemoveAt(selectedNode.Index);
                        selectedNode.Remove();
                    }

                    // Gives the new index of the node that followed the last removed one, since
                    // every removed node sat at or before lastIndex. For example, with six nodes
                    // and 2 and 4 selected: lastIndex 4, count 2, prevIndex 3, which is the old
                    // node 5.
                    prevIndex = lastIndex - numOfNodesSelected + 1;

                    //Update Display index (prevIndex) if invalid or out of range
                    // Update with last visible index if display index is >= Number of nodes.
                    // If index of prev node is not in selection. Set display to prev index node
                    if (prevIndex >= m_mathDescriptionExplorer.Nodes.Count)
                    {
                        // When the removed nodes reached the end, there is no following node, so
                        // selection falls back to the control's last displayed node.
                        m_mathDescriptionExplorer.SelectedNode = m_mathDescriptionExplorer.GetLastDisplayedNode();
                    }
                    else
                    {
                        foreach (Node node in m_mathDescriptionExplorer.Nodes)
                        {
                            if (prevIndex == node.Index)
                            {
                                m_mathDescriptionExplorer.SelectedNode = node;
                                break;
                            }
                        }
                    }

                    //Update UI Components
                    SetEditVisibility(m_mathDescriptionExplorer.Nodes.Count > 0);

                    if (m_mathDescriptionExplorer.Nodes.Count == 0)
                    {
                        // Clears the current entry so a later UpdateCurrentFunction cannot write
                        // into a removed description.
                        m_mathDescription = null;
                    }
                }
            }
        }

        /// <summary>
        /// Duplicates each selected entry under a fresh default name and makes the last copy
        /// current. Each name is chosen after earlier copies were added, so copies never share a
        /// name.
        /// </summary>
        private void buttonCopy_Click(object sender, EventArgs e)
        {
            UpdateCurrentFunction();

            string name;
            object[] parameters;

            // Iterates a snapshot list, because UpdateListView rebuilds the tree inside the loop
            // and discards the selected nodes.
            foreach (Node node in m_mathDescriptionExplorer.SelectedNodes.Cast<Node>().ToList())
            {
                name = GetDefaultName();
                if (name != null)
                {
                    MathDescription sourceDescription = node.Tag as MathDescription;
                    MathDescription mathDescription = new MathDescription(sourceDescription);
                    mathDescription.Name = name;

                    parameters = sourceDescription.Parameters;
                    object[] clonedParameters = null;
                    if (parameters != null)
                    {
                        int numParameters = parameters.Length;
                        clonedParameters = new object[numParameters];
                        for (int i = 0; i < numParameters; i++)
                        {
                            // Parameters that implement ICloneable are cloned; any others are
                            // shared by reference between source and copy.
                            ICloneable cloneable = parameters[i] as ICloneable;
                            if (cloneable != null)
                            {
                                clonedParameters[i] = cloneable.Clone();
                            }
                            else
                            {
                                clonedParameters[i] = parameters[i];
                            }
                        }
                    }
                    mathDescription.Parameters = clonedParameters;
                    m_mathDescriptions.Add(mathDescription);
                    Display(mathDescription);
                    UpdateListView();

                    //Select Added Node
                    m_mathDescriptionExplorer.SelectedNode = GetNode(m_mathDescription);
                }
            }
            // After the loop the grid shows the parameters of the last copy made.
            Parameters = m_mathDescription.Parameters;
        }

        private void Display(MathDescription mathDescription)
        {
            // Must be set before the Parameters assignment below, whose setter reads the current
            // entry's summaries.
            m_mathDescription = mathDescription;

            m_basicName.Text = m_mathDescription.Name;
            m_basicfunctionNameCombo.Text = m_mathDescription.FunctionName;
            Parameters = m_mathDescription.Parameters;
        }

        /// <summary>
        /// Linear search by Equals on each node's Tag; returns null when no node holds the entry.
        /// </summary>
        private Node GetNode(MathDescription mathDescription)
        {
            Node node = null;
            foreach (Node candidateNode in m_mathDescriptionExplorer.Nodes)
            {
                if (mathDescription.Equals(candidateNode.Tag))
                {
                    node = candidateNode;
                    break;
                }
            }

            return node;
        }

        private void m_mathDescriptionExplorer_AfterSelect(TreeControl tc, NodeEventArgs e)
        {
            // Runs while m_mathDescription is still the previously shown entry, so pending edits
            // are saved to it before the display switches.
            UpdateCurrentFunction();

            if (m_mathDescriptionExplorer.SelectedNodes.Count == 1)
            {
                SetMultipleSelect(false);
                Display(e.Node.Tag as MathDescription);
            }
            else
            {
                SetMultipleSelect(true);
            }
        }

        private void m_mathDescriptionExplorer_AfterDeselect(TreeControl tc, NodeEventArgs e)
        {
            UpdateCurrentFunction();

            // With no nodes left selected the editors keep their current state.
            int cellsSelected = m_mathDescriptionExplorer.SelectedNodes.Count;
            if (cellsSelected == 1)
            {
                SetMultipleSelect(false);
                Display(m_mathDescriptionExplorer.SelectedNode.Tag as MathDescription);
            }
            else if (cellsSelected != 0)
            {
                SetMultipleSelect(true);
            }
        }

        private void m_basicfunctionNameCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            //If the function is changed to a different function, parameters will be reset
            m_mathDescription.SetFunction(GetFunctionDetails(m_basicfunctionNameCombo.Text));

            Parameters = m_mathDescription.Parameters;
            SetNodeIconStatus(m_mathDescriptionExplorer.SelectedNode);
        }

        //Set the m_mathDescriptionExplorer node status based on the MathDescription
        private void SetMathDescriptionStatus()
        {
            foreach (Node node in m_mathDescriptionExplorer.Nodes)
            {
                SetNodeIconStatus(node);
            }
        }

        /// <summary>
        /// An entry gets the error icon when it has no parameter summaries or an empty function
        /// name; otherwise it gets the ok icon.
        /// </summary>
        private void SetNodeIconStatus(Node node)
        {
            MathDescription mathDescription = node.Tag as MathDescription;

            node.Icon = (mathDescription.ParameterSummary == null || mathDescription.FunctionName.Length == 0) ? m_errorIcon : m_okIcon;
        }

        /// <summary>
        /// Save changes
        /// </summary>
        public void Apply()
        {
            // Hands the manager new copies, so later edits in this view do not change the saved
            // descriptions until Apply runs again.
            List<MathDescription> tempMathDescriptions = m_mathDescriptions.Select(d => new MathDescription(d)).ToList();

            switch (m_viewType)
            {
                case BasicViewType.Channels:
                    m_advancedMathManager.ChannelMathDescriptions = tempMathDescriptions;
                    break;
                case BasicViewType.Events:
                    m_advancedMathManager.EventMathDescriptions = tempMathDescriptions;
                    break;
                case BasicViewType.Metrics:
                    m_advancedMathManager.MetricMathDescriptions = tempMathDescriptions;
                    break;
                default:
                    // Any view type outside the three handled ones throws instead of saving
                    // nothing.
                    throw new NotSupportedException("Invalid view type");
            }
        }

        /// <summary>
        /// Depth-first search: each child is checked, then searched recursively before the next
        /// sibling. It returns the first item whose property type is ConstantWraper, or null.
        /// </summary>
        private GridItem GetConstWrapGridItem(GridItem giParent)
        {
            GridItem constWrapGridItem = null;

            foreach (GridItem gridItem in giParent.GridItems)
            {
                if (gridItem.PropertyDescriptor != null && gridItem.PropertyDescriptor.PropertyType == typeof(ConstantWraper))
                {
                    constWrapGridItem = gridItem;
                    break;
                }

                constWrapGridItem = GetConstWrapGridItem(gridItem);
                if (constWrapGridItem != null)
                {
                    break;
                }
            }

            return constWrapGridItem;
        }
    }
}
