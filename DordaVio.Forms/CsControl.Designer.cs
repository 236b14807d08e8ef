namespace DordaVio.Forms
{
    partial class CsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private QWhale.Editor.SyntaxEdit m_syntaxEdit;
        private QWhale.Syntax.Parsers.CsParser m_csParser;
        private System.Windows.Forms.ContextMenuStrip m_contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem m_optionsMenuItem;
        private System.Windows.Forms.ToolStripSeparator m_optionsSeparator;
        private System.Windows.Forms.ToolStripMenuItem m_findMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_replaceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_gotoLineNumberMenuItem;
        private System.Windows.Forms.ToolStripSeparator m_searchSeparator;
        private System.Windows.Forms.ToolStripMenuItem m_undoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_redoMenuItem;
        private System.Windows.Forms.ToolStripSeparator m_editSeparator;
        private System.Windows.Forms.ToolStripMenuItem m_cutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_copyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_pasteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_intelliSenseMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_transposeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_transposeCharMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_transposeWordMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_transposeLineMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_intelliSenseCompleteWordMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_intelliSenseParameterInfoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_intelliSenseListMembersMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_intelliSenseQuickInfoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_intelliSenseCodeSnippetsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_intelliSenseFormatSelectionMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_intelliSenseFormatDocumentMenuItem;
        private System.Windows.Forms.ToolStripSeparator m_codeSnippetsSeparator;
        private System.Windows.Forms.ToolStripSeparator m_formatSeparator;
        private System.Windows.Forms.ToolStripContainer m_mainContainer;
        private System.Windows.Forms.StatusStrip m_statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel m_positionStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel m_emptyLabel;
        private System.Windows.Forms.ToolStripStatusLabel m_insertStatusLabel;
        private System.Windows.Forms.ToolStripMenuItem m_toggleAllOutliningMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_toggleOutlingExpansionMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_collapseToDefinitionMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_bookmarksMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_nextBookmarkMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_previousBookmarkMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_clearBookmarksMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_toggleBookmarkMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_goToDefinitionMenuItem;
        private System.Windows.Forms.ToolStripSeparator m_intellisenseSeparator;
        private System.Windows.Forms.ToolStripSeparator m_definitionSeparator;
        private System.Windows.Forms.ToolStripMenuItem m_printMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_pageSetupMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_printPreviewMenuItem;
        private System.Windows.Forms.ToolStripSeparator m_printSeparator;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CsControl));
            this.m_toggleAllOutliningMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toggleOutlingExpansionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_collapseToDefinitionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_syntaxEdit = new QWhale.Editor.SyntaxEdit(this.components);
            this.m_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_cutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_copyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_pasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_editSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_undoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_redoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_searchSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_findMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_replaceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_gotoLineNumberMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_definitionSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_goToDefinitionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_intellisenseSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_printMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_pageSetupMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_printPreviewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_printSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_bookmarksMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toggleBookmarkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_nextBookmarkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_previousBookmarkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_clearBookmarksMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_intelliSenseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_intelliSenseCompleteWordMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_intelliSenseParameterInfoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_intelliSenseListMembersMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_intelliSenseQuickInfoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_codeSnippetsSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_intelliSenseCodeSnippetsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_formatSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_intelliSenseFormatSelectionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_intelliSenseFormatDocumentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_transposeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_transposeCharMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_transposeWordMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_transposeLineMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_optionsSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.m_optionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_csParser = new QWhale.Syntax.Parsers.CsParser();
            this.m_mainContainer = new System.Windows.Forms.ToolStripContainer();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_emptyLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_positionStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_insertStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            var m_outliningMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_contextMenuStrip.SuspendLayout();
            this.m_mainContainer.BottomToolStripPanel.SuspendLayout();
            this.m_mainContainer.ContentPanel.SuspendLayout();
            this.m_mainContainer.SuspendLayout();
            this.m_statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_outliningMenuItem
            //
            m_outliningMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.m_toggleAllOutliningMenuItem,
                this.m_toggleOutlingExpansionMenuItem,
                this.m_collapseToDefinitionMenuItem});
            m_outliningMenuItem.Name = "m_outliningMenuItem";
            m_outliningMenuItem.Size = new System.Drawing.Size(212, 22);
            m_outliningMenuItem.Text = "Outlining";
            // 
            // m_toggleAllOutliningMenuItem
            // 
            this.m_toggleAllOutliningMenuItem.Name = "m_toggleAllOutliningMenuItem";
            this.m_toggleAllOutliningMenuItem.ShortcutKeyDisplayString = "Ctrl+M, L";
            this.m_toggleAllOutliningMenuItem.Size = new System.Drawing.Size(261, 22);
            this.m_toggleAllOutliningMenuItem.Text = "Toggle All Outlining";
            this.m_toggleAllOutliningMenuItem.Click += new System.EventHandler(this.m_toggleAllOutliningMenuItem_Click);
            // 
            // m_toggleOutlingExpansionMenuItem
            // 
            this.m_toggleOutlingExpansionMenuItem.Name = "m_toggleOutlingExpansionMenuItem";
            this.m_toggleOutlingExpansionMenuItem.ShortcutKeyDisplayString = "Ctrl+M, M";
            this.m_toggleOutlingExpansionMenuItem.Size = new System.Drawing.Size(261, 22);
            this.m_toggleOutlingExpansionMenuItem.Text = "Toggle Outling Expansion";
            this.m_toggleOutlingExpansionMenuItem.Click += new System.EventHandler(this.m_toggleOutlingExpansionMenuItem_Click);
            // 
            // m_collapseToDefinitionMenuItem
            // 
            this.m_collapseToDefinitionMenuItem.Name = "m_collapseToDefinitionMenuItem";
            this.m_collapseToDefinitionMenuItem.ShortcutKeyDisplayString = "Ctrl+M, O";
            this.m_collapseToDefinitionMenuItem.Size = new System.Drawing.Size(261, 22);
            this.m_collapseToDefinitionMenuItem.Text = "Collapse to Definition";
            this.m_collapseToDefinitionMenuItem.Click += new System.EventHandler(this.m_collapseToDefinitionMenuItem_Click);
            // 
            // m_syntaxEdit
            // 
            this.m_syntaxEdit.BackColor = System.Drawing.SystemColors.Window;
            this.m_syntaxEdit.Braces.BracesOptions = QWhale.Editor.TextSource.BracesOptions.Enabled;
            this.m_syntaxEdit.ContextMenuStrip = this.m_contextMenuStrip;
            this.m_syntaxEdit.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.m_syntaxEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_syntaxEdit.Font = new System.Drawing.Font("Courier New", 10F);
            this.m_syntaxEdit.Gutter.Options = QWhale.Editor.GutterOptions.BookMarks | QWhale.Editor.GutterOptions.LineNumbers | QWhale.Editor.GutterOptions.Outlining;
            this.m_syntaxEdit.Lexer = this.m_csParser;
            this.m_syntaxEdit.Location = new System.Drawing.Point(0, 0);
            this.m_syntaxEdit.Name = "m_syntaxEdit";
            this.m_syntaxEdit.Outlining.AllowOutlining = true;
            this.m_syntaxEdit.Size = new System.Drawing.Size(560, 338);
            this.m_syntaxEdit.TabIndex = 0;
            this.m_syntaxEdit.Text = "";
            this.m_syntaxEdit.UseDefaultMenu = false;
            this.m_syntaxEdit.SourceStateChanged += new QWhale.Editor.NotifyEvent(this.m_syntaxEdit_SourceStateChanged);
            this.m_syntaxEdit.TextChanged += new System.EventHandler(this.m_syntaxEdit_TextChanged);
            // 
            // m_contextMenuStrip
            // 
            this.m_contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_cutMenuItem,
            this.m_copyMenuItem,
            this.m_pasteMenuItem,
            this.m_editSeparator,
            this.m_undoMenuItem,
            this.m_redoMenuItem,
            this.m_searchSeparator,
            this.m_findMenuItem,
            this.m_replaceMenuItem,
            this.m_gotoLineNumberMenuItem,
            this.m_definitionSeparator,
            this.m_goToDefinitionMenuItem,
            this.m_intellisenseSeparator,
            this.m_printMenuItem,
            this.m_pageSetupMenuItem,
            this.m_printPreviewMenuItem,
            this.m_printSeparator,
            this.m_bookmarksMenuItem,
            m_outliningMenuItem,
            this.m_intelliSenseMenuItem,
            this.m_transposeMenuItem,
            this.m_optionsSeparator,
            this.m_optionsMenuItem});
            this.m_contextMenuStrip.Name = "m_contextMenuStrip";
            this.m_contextMenuStrip.Size = new System.Drawing.Size(213, 414);
            this.m_contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.m_contextMenuStrip_Opening);
            // 
            // m_cutMenuItem
            // 
            this.m_cutMenuItem.Name = "m_cutMenuItem";
            this.m_cutMenuItem.ShortcutKeyDisplayString = "Ctrl+X";
            this.m_cutMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_cutMenuItem.Text = "Cut";
            this.m_cutMenuItem.Click += new System.EventHandler(this.m_cutMenuItem_Click);
            // 
            // m_copyMenuItem
            // 
            this.m_copyMenuItem.Name = "m_copyMenuItem";
            this.m_copyMenuItem.ShortcutKeyDisplayString = "Ctrl+C";
            this.m_copyMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_copyMenuItem.Text = "Copy";
            this.m_copyMenuItem.Click += new System.EventHandler(this.m_copyMenuItem_Click);
            // 
            // m_pasteMenuItem
            // 
            this.m_pasteMenuItem.Name = "m_pasteMenuItem";
            this.m_pasteMenuItem.ShortcutKeyDisplayString = "Ctrl+V";
            this.m_pasteMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_pasteMenuItem.Text = "Paste";
            this.m_pasteMenuItem.Click += new System.EventHandler(this.m_pasteMenuItem_Click);
            // 
            // m_editSeparator
            // 
            this.m_editSeparator.Name = "m_editSeparator";
            this.m_editSeparator.Size = new System.Drawing.Size(209, 6);
            // 
            // m_undoMenuItem
            // 
            this.m_undoMenuItem.Name = "m_undoMenuItem";
            this.m_undoMenuItem.ShortcutKeyDisplayString = "Ctrl+Z";
            this.m_undoMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_undoMenuItem.Text = "Undo";
            this.m_undoMenuItem.Click += new System.EventHandler(this.m_undoMenuItem_Click);
            // 
            // m_redoMenuItem
            // 
            this.m_redoMenuItem.Name = "m_redoMenuItem";
            this.m_redoMenuItem.ShortcutKeyDisplayString = "Ctrl+Y";
            this.m_redoMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_redoMenuItem.Text = "Redo";
            this.m_redoMenuItem.Click += new System.EventHandler(this.m_redoMenuItem_Click);
            // 
            // m_searchSeparator
            // 
            this.m_searchSeparator.Name = "m_searchSeparator";
            this.m_searchSeparator.Size = new System.Drawing.Size(209, 6);
            // 
            // m_findMenuItem
            // 
            this.m_findMenuItem.Name = "m_findMenuItem";
            this.m_findMenuItem.ShortcutKeyDisplayString = "Ctrl+F";
            this.m_findMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_findMenuItem.Text = "Find";
            this.m_findMenuItem.Click += new System.EventHandler(this.m_findMenuItem_Click);
            // 
            // m_replaceMenuItem
            // 
            this.m_replaceMenuItem.Name = "m_replaceMenuItem";
            this.m_replaceMenuItem.ShortcutKeyDisplayString = "Ctrl+H";
            this.m_replaceMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_replaceMenuItem.Text = "Replace";
            this.m_replaceMenuItem.Click += new System.EventHandler(this.m_replaceMenuItem_Click);
            // 
            // m_gotoLineNumberMenuItem
            // 
            this.m_gotoLineNumberMenuItem.Name = "m_gotoLineNumberMenuItem";
            this.m_gotoLineNumberMenuItem.ShortcutKeyDisplayString = "Ctrl+G";
            this.m_gotoLineNumberMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_gotoLineNumberMenuItem.Text = "Go to Line Number";
            this.m_gotoLineNumberMenuItem.Click += new System.EventHandler(this.m_gotoLineNumberMenuItem_Click);
            // 
            // m_definitionSeparator
            // 
            this.m_definitionSeparator.Name = "m_definitionSeparator";
            this.m_definitionSeparator.Size = new System.Drawing.Size(209, 6);
            // 
            // m_goToDefinitionMenuItem
            // 
            this.m_goToDefinitionMenuItem.Name = "m_goToDefinitionMenuItem";
            this.m_goToDefinitionMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_goToDefinitionMenuItem.Text = "Go to Definition";
            this.m_goToDefinitionMenuItem.Click += new System.EventHandler(this.m_goToDefinitionMenuItem_Click);
            // 
            // m_intellisenseSeparator
            // 
            this.m_intellisenseSeparator.Name = "m_intellisenseSeparator";
            this.m_intellisenseSeparator.Size = new System.Drawing.Size(209, 6);
            // 
            // m_printMenuItem
            // 
            this.m_printMenuItem.Name = "m_printMenuItem";
            this.m_printMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_printMenuItem.Text = "Print...";
            this.m_printMenuItem.Click += new System.EventHandler(this.m_printMenuItem_Click);
            // 
            // m_pageSetupMenuItem
            // 
            this.m_pageSetupMenuItem.Name = "m_pageSetupMenuItem";
            this.m_pageSetupMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_pageSetupMenuItem.Text = "Page Setup";
            this.m_pageSetupMenuItem.Click += new System.EventHandler(this.m_pageSetupMenuItem_Click);
            // 
            // m_printPreviewMenuItem
            // 
            this.m_printPreviewMenuItem.Name = "m_printPreviewMenuItem";
            this.m_printPreviewMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_printPreviewMenuItem.Text = "Print Preview";
            this.m_printPreviewMenuItem.Click += new System.EventHandler(this.m_printPreviewMenuItem_Click);
            // 
            // m_printSeparator
            // 
            this.m_printSeparator.Name = "m_printSeparator";
            this.m_printSeparator.Size = new System.Drawing.Size(209, 6);
            // 
            // m_bookmarksMenuItem
            // 
            this.m_bookmarksMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toggleBookmarkMenuItem,
            this.m_nextBookmarkMenuItem,
            this.m_previousBookmarkMenuItem,
            this.m_clearBookmarksMenuItem});
            this.m_bookmarksMenuItem.Name = "m_bookmarksMenuItem";
            this.m_bookmarksMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_bookmarksMenuItem.Text = "Bookmarks";
            // 
            // m_toggleBookmarkMenuItem
            // 
            this.m_toggleBookmarkMenuItem.Name = "m_toggleBookmarkMenuItem";
            this.m_toggleBookmarkMenuItem.ShortcutKeyDisplayString = "Ctrl+K, K";
            this.m_toggleBookmarkMenuItem.Size = new System.Drawing.Size(226, 22);
            this.m_toggleBookmarkMenuItem.Text = "Toggle Bookmark";
            this.m_toggleBookmarkMenuItem.Click += new System.EventHandler(this.m_toggleBookmarkMenuItem_Click);
            // 
            // m_nextBookmarkMenuItem
            // 
            this.m_nextBookmarkMenuItem.Name = "m_nextBookmarkMenuItem";
            this.m_nextBookmarkMenuItem.ShortcutKeyDisplayString = "Ctrl+K, N";
            this.m_nextBookmarkMenuItem.Size = new System.Drawing.Size(226, 22);
            this.m_nextBookmarkMenuItem.Text = "Next Bookmark";
            this.m_nextBookmarkMenuItem.Click += new System.EventHandler(this.m_nextBookmarkMenuItem_Click);
            // 
            // m_previousBookmarkMenuItem
            // 
            this.m_previousBookmarkMenuItem.Name = "m_previousBookmarkMenuItem";
            this.m_previousBookmarkMenuItem.ShortcutKeyDisplayString = "Ctrl+K, P";
            this.m_previousBookmarkMenuItem.Size = new System.Drawing.Size(226, 22);
            this.m_previousBookmarkMenuItem.Text = "Previous Bookmark";
            this.m_previousBookmarkMenuItem.Click += new System.EventHandler(this.m_previousBookmarkMenuItem_Click);
            // 
            // m_clearBookmarksMenuItem
            // 
            this.m_clearBookmarksMenuItem.Name = "m_clearBookmarksMenuItem";
            this.m_clearBookmarksMenuItem.ShortcutKeyDisplayString = "Ctrl+K, L";
            this.m_clearBookmarksMenuItem.Size = new System.Drawing.Size(226, 22);
            this.m_clearBookmarksMenuItem.Text = "Clear Bookmarks";
            this.m_clearBookmarksMenuItem.Click += new System.EventHandler(this.m_clearBookmarksMenuItem_Click);
            // 
            // m_intelliSenseMenuItem
            // 
            this.m_intelliSenseMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_intelliSenseCompleteWordMenuItem,
            this.m_intelliSenseParameterInfoMenuItem,
            this.m_intelliSenseListMembersMenuItem,
            this.m_intelliSenseQuickInfoMenuItem,
            this.m_codeSnippetsSeparator,
            this.m_intelliSenseCodeSnippetsMenuItem,
            this.m_formatSeparator,
            this.m_intelliSenseFormatSelectionMenuItem,
            this.m_intelliSenseFormatDocumentMenuItem});
            this.m_intelliSenseMenuItem.Name = "m_intelliSenseMenuItem";
            this.m_intelliSenseMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_intelliSenseMenuItem.Text = "IntelliSense";
            // 
            // m_intelliSenseCompleteWordMenuItem
            // 
            this.m_intelliSenseCompleteWordMenuItem.Name = "m_intelliSenseCompleteWordMenuItem";
            this.m_intelliSenseCompleteWordMenuItem.ShortcutKeyDisplayString = "Ctrl+Space";
            this.m_intelliSenseCompleteWordMenuItem.Size = new System.Drawing.Size(249, 22);
            this.m_intelliSenseCompleteWordMenuItem.Text = "Complete Word";
            this.m_intelliSenseCompleteWordMenuItem.Click += new System.EventHandler(this.m_intelliSenseCompleteWordMenuItem_Click);
            // 
            // m_intelliSenseParameterInfoMenuItem
            // 
            this.m_intelliSenseParameterInfoMenuItem.Name = "m_intelliSenseParameterInfoMenuItem";
            this.m_intelliSenseParameterInfoMenuItem.ShortcutKeyDisplayString = "Ctrl+Shift+Space";
            this.m_intelliSenseParameterInfoMenuItem.Size = new System.Drawing.Size(249, 22);
            this.m_intelliSenseParameterInfoMenuItem.Text = "Parameter Info";
            this.m_intelliSenseParameterInfoMenuItem.Click += new System.EventHandler(this.m_intelliSenseParameterInfoMenuItem_Click);
            // 
            // m_intelliSenseListMembersMenuItem
            // 
            this.m_intelliSenseListMembersMenuItem.Name = "m_intelliSenseListMembersMenuItem";
            this.m_intelliSenseListMembersMenuItem.ShortcutKeyDisplayString = "Ctrl+J";
            this.m_intelliSenseListMembersMenuItem.Size = new System.Drawing.Size(249, 22);
            this.m_intelliSenseListMembersMenuItem.Text = "List Members";
            this.m_intelliSenseListMembersMenuItem.Click += new System.EventHandler(this.m_intelliSenseListMembersMenuItem_Click);
            // 
            // m_intelliSenseQuickInfoMenuItem
            // 
            this.m_intelliSenseQuickInfoMenuItem.Name = "m_intelliSenseQuickInfoMenuItem";
            this.m_intelliSenseQuickInfoMenuItem.ShortcutKeyDisplayString = "Ctrl+K, I";
            this.m_intelliSenseQuickInfoMenuItem.Size = new System.Drawing.Size(249, 22);
            this.m_intelliSenseQuickInfoMenuItem.Text = "Quick Info";
            this.m_intelliSenseQuickInfoMenuItem.Click += new System.EventHandler(this.m_intelliSenseQuickInfoMenuItem_Click);
            // 
            // m_codeSnippetsSeparator
            // 
            this.m_codeSnippetsSeparator.Name = "m_codeSnippetsSeparator";
            this.m_codeSnippetsSeparator.Size = new System.Drawing.Size(246, 6);
            // 
            // m_intelliSenseCodeSnippetsMenuItem
            // 
            this.m_intelliSenseCodeSnippetsMenuItem.Name = "m_intelliSenseCodeSnippetsMenuItem";
            this.m_intelliSenseCodeSnippetsMenuItem.ShortcutKeyDisplayString = "Ctrl+K, X";
            this.m_intelliSenseCodeSnippetsMenuItem.Size = new System.Drawing.Size(249, 22);
            this.m_intelliSenseCodeSnippetsMenuItem.Text = "Code Snippets";
            this.m_intelliSenseCodeSnippetsMenuItem.Click += new System.EventHandler(this.m_intelliSenseCodeSnippetsMenuItem_Click);
            // 
            // m_formatSeparator
            // 
            this.m_formatSeparator.Name = "m_formatSeparator";
            this.m_formatSeparator.Size = new System.Drawing.Size(246, 6);
            // 
            // m_intelliSenseFormatSelectionMenuItem
            // 
            this.m_intelliSenseFormatSelectionMenuItem.Name = "m_intelliSenseFormatSelectionMenuItem";
            this.m_intelliSenseFormatSelectionMenuItem.ShortcutKeyDisplayString = "Ctrl+K, F";
            this.m_intelliSenseFormatSelectionMenuItem.Size = new System.Drawing.Size(249, 22);
            this.m_intelliSenseFormatSelectionMenuItem.Text = "Format Selection";
            this.m_intelliSenseFormatSelectionMenuItem.Click += new System.EventHandler(this.m_intelliSenseFormatSelectionMenuItem_Click);
            // 
            // m_intelliSenseFormatDocumentMenuItem
            // 
            this.m_intelliSenseFormatDocumentMenuItem.Name = "m_intelliSenseFormatDocumentMenuItem";
            this.m_intelliSenseFormatDocumentMenuItem.ShortcutKeyDisplayString = "Ctrl+K, D";
            this.m_intelliSenseFormatDocumentMenuItem.Size = new System.Drawing.Size(249, 22);
            this.m_intelliSenseFormatDocumentMenuItem.Text = "Format Document";
            this.m_intelliSenseFormatDocumentMenuItem.Click += new System.EventHandler(this.m_intelliSenseFormatDocumentMenuItem_Click);
            // 
            // m_transposeMenuItem
            // 
            this.m_transposeMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_transposeCharMenuItem,
            this.m_transposeWordMenuItem,
            this.m_transposeLineMenuItem});
            this.m_transposeMenuItem.Name = "m_transposeMenuItem";
            this.m_transposeMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_transposeMenuItem.Text = "Transpose";
            // 
            // m_transposeCharMenuItem
            // 
            this.m_transposeCharMenuItem.Name = "m_transposeCharMenuItem";
            this.m_transposeCharMenuItem.ShortcutKeyDisplayString = "Ctrl+T";
            this.m_transposeCharMenuItem.Size = new System.Drawing.Size(179, 22);
            this.m_transposeCharMenuItem.Text = "Char";
            this.m_transposeCharMenuItem.Click += new System.EventHandler(this.m_transposeCharMenuItem_Click);
            // 
            // m_transposeWordMenuItem
            // 
            this.m_transposeWordMenuItem.Name = "m_transposeWordMenuItem";
            this.m_transposeWordMenuItem.ShortcutKeyDisplayString = "Ctrl+Shift+T";
            this.m_transposeWordMenuItem.Size = new System.Drawing.Size(179, 22);
            this.m_transposeWordMenuItem.Text = "Word";
            this.m_transposeWordMenuItem.Click += new System.EventHandler(this.m_transposeWordMenuItem_Click);
            // 
            // m_transposeLineMenuItem
            // 
            this.m_transposeLineMenuItem.Name = "m_transposeLineMenuItem";
            this.m_transposeLineMenuItem.ShortcutKeyDisplayString = "Alt+Shift+T";
            this.m_transposeLineMenuItem.Size = new System.Drawing.Size(179, 22);
            this.m_transposeLineMenuItem.Text = "Line";
            this.m_transposeLineMenuItem.Click += new System.EventHandler(this.m_transposeLineMenuItem_Click);
            // 
            // m_optionsSeparator
            // 
            this.m_optionsSeparator.Name = "m_optionsSeparator";
            this.m_optionsSeparator.Size = new System.Drawing.Size(209, 6);
            // 
            // m_optionsMenuItem
            // 
            this.m_optionsMenuItem.Name = "m_optionsMenuItem";
            this.m_optionsMenuItem.Size = new System.Drawing.Size(212, 22);
            this.m_optionsMenuItem.Text = "Options";
            this.m_optionsMenuItem.Click += new System.EventHandler(this.m_optionsMenuItem_Click);
            // 
            // m_csParser
            // 
            this.m_csParser.DefaultState = 0;
            this.m_csParser.Options = (QWhale.Syntax.SyntaxOptions)(((QWhale.Syntax.SyntaxOptions.Recursive | QWhale.Syntax.SyntaxOptions.ContinueTokenLoop) 
            | QWhale.Syntax.SyntaxOptions.Brackets) 
            | QWhale.Syntax.SyntaxOptions.Scopes);
            this.m_csParser.XmlScheme = resources.GetString("m_csParser.XmlScheme");
            // 
            // m_mainContainer
            // 
            // 
            // m_mainContainer.BottomToolStripPanel
            // 
            this.m_mainContainer.BottomToolStripPanel.Controls.Add(this.m_statusStrip);
            // 
            // m_mainContainer.ContentPanel
            // 
            this.m_mainContainer.ContentPanel.Controls.Add(this.m_syntaxEdit);
            this.m_mainContainer.ContentPanel.Size = new System.Drawing.Size(560, 338);
            this.m_mainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainContainer.LeftToolStripPanelVisible = false;
            this.m_mainContainer.Location = new System.Drawing.Point(0, 0);
            this.m_mainContainer.Name = "m_mainContainer";
            this.m_mainContainer.RightToolStripPanelVisible = false;
            this.m_mainContainer.Size = new System.Drawing.Size(560, 360);
            this.m_mainContainer.TabIndex = 1;
            this.m_mainContainer.Text = "toolStripContainer1";
            this.m_mainContainer.TopToolStripPanelVisible = false;
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.AllowItemReorder = true;
            this.m_statusStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_emptyLabel,
            this.m_positionStatusLabel,
            this.m_insertStatusLabel});
            this.m_statusStrip.Location = new System.Drawing.Point(0, 0);
            this.m_statusStrip.Name = "m_statusStrip";
            this.m_statusStrip.Size = new System.Drawing.Size(560, 22);
            this.m_statusStrip.SizingGrip = false;
            this.m_statusStrip.TabIndex = 0;
            // 
            // m_emptyLabel
            // 
            this.m_emptyLabel.Name = "m_emptyLabel";
            this.m_emptyLabel.Size = new System.Drawing.Size(343, 17);
            this.m_emptyLabel.Spring = true;
            // 
            // m_positionStatusLabel
            // 
            this.m_positionStatusLabel.AutoSize = false;
            this.m_positionStatusLabel.Name = "m_positionStatusLabel";
            this.m_positionStatusLabel.Size = new System.Drawing.Size(178, 17);
            this.m_positionStatusLabel.Text = "Line 2147483647 Char 2147483647";
            // 
            // m_insertStatusLabel
            // 
            this.m_insertStatusLabel.AutoSize = false;
            this.m_insertStatusLabel.Name = "m_insertStatusLabel";
            this.m_insertStatusLabel.Size = new System.Drawing.Size(24, 17);
            this.m_insertStatusLabel.Text = "INS";
            // 
            // CsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_mainContainer);
            this.Name = "CsControl";
            this.Size = new System.Drawing.Size(560, 360);
            this.m_contextMenuStrip.ResumeLayout(false);
            this.m_mainContainer.BottomToolStripPanel.ResumeLayout(false);
            this.m_mainContainer.BottomToolStripPanel.PerformLayout();
            this.m_mainContainer.ContentPanel.ResumeLayout(false);
            this.m_mainContainer.ResumeLayout(false);
            this.m_mainContainer.PerformLayout();
            this.m_statusStrip.ResumeLayout(false);
            this.m_statusStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
