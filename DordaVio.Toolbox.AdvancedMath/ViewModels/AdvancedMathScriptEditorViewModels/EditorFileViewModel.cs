/*
 * Holds the state of one open script tab: its header, source, text, error list and an autocomplete
 * list driven by key events. Setting DocumentContent tracks dirtiness by comparing against the
 * first non-empty text received, and adds or removes a trailing asterisk on the header. KeyDown
 * extends a typed prefix, KeyUp shortens it on Backspace, and Space and BoxClosed clear it; each
 * change refilters the suggestion list by that prefix. A drill-down request swaps in a nested list
 * that acts as the baseline while drill-down mode lasts. IntellisensePopUpHeight switches between
 * 0 and 200 as the list empties or refills.
 */
using Qualefen.UI;
using DordaVio.Toolbox.AdvancedMath.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Syncfusion.Windows.Edit;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathScriptEditorViewModels
{
    public class EditorFileViewModel : INotifyPropertyChanged
    {
        private string m_documentContent;
        private string m_documentSource;
        private string m_header;
        private string m_originalContent;
        private bool m_isDrillDown;
        /// <summary>
        /// Baseline list for the current drill-down, set by EditDrillDown. It is used in place of
        /// the full list while m_isDrillDown is true.
        /// </summary>
        private List<CustomIntellisenseItem> m_allDrillIntellisenseItems;

        public List<Error> Errors { get; } = new List<Error>();
       
        /// <summary>
        /// Prefix typed since the last period, space or box close. FilterList matches suggestion
        /// text against it.
        /// </summary>
        private readonly StringBuilder m_currentIntellisenseText = new StringBuilder();
        private readonly List<CustomIntellisenseItem> m_allIntellisenseItems;
        private List<CustomIntellisenseItem> m_intellisenseItems;
        private int m_IntellisensePopUpHeight;

        internal EditorFileViewModel(string header, string source, List<CustomIntellisenseItem> intellisenseItems)
        {
            m_header = header;
            // OriginalHeader starts as the given header. It is refreshed from Header each time the
            // content first turns dirty, so it holds the header without the asterisk.
            OriginalHeader = header;
            m_documentSource = source;
            m_intellisenseItems = intellisenseItems;
            // Both fields start as the same list instance. FilterList and the resets build new
            // lists rather than editing this one.
            m_allIntellisenseItems = intellisenseItems;
            EditorKeyDown = new SimpleCommand<KeyEventArgs>(KeyDown);
            EditorKeyUp = new SimpleCommand<KeyEventArgs>(KeyUp);
            IntellisenseBoxClosed = new SimpleCommand(BoxClosed);
            IntellisenseDrillDown = new SimpleCommand<EditIntellisenseArgs>(EditDrillDown);
        }

        public string OriginalHeader
        {
            get;
            private set;
        }
        
        public string Header
        {
            get
            {
                return m_header;
            }
            set
            {  
                if (m_header != value)
                {
                    m_header = value;
                    OnPropertyChanged("Header");
                }
            }
        }

        public string DocumentSource
        {
            get
            {
                return m_documentSource;
            }
            set
            {  
                if (m_documentSource != value)
                {
                    m_documentSource = value;
                    OnPropertyChanged("DocumentSource");
                }
            }
        }

        public string DocumentContent
        {
            get
            {
                return m_documentContent;
            }
            set
            {
                if (m_documentContent != value)
                {
                    // The first assignment made while both the current text and the baseline are
                    // empty becomes the baseline, without marking the tab dirty. An empty value
                    // leaves the baseline empty, so the first non-empty text ends up as the
                    // baseline.
                    if (string.IsNullOrEmpty(m_documentContent) && string.IsNullOrEmpty(m_originalContent))
                    {
                        m_originalContent = value;
                    }
                    else if (!string.IsNullOrEmpty(m_documentContent) || !string.IsNullOrEmpty(value))
                    {
                        // Example: with baseline "x=1" and header "Calc", typing to "x=12" sets
                        // IsDirty, sets OriginalHeader to "Calc" and sets Header to "Calc*".
                        // Deleting back to "x=1" strips the asterisk and clears IsDirty. Further
                        // edits made while already dirty change nothing here.
                        if (m_originalContent != value && !IsDirty)
                        {
                            IsDirty = true;
                            OriginalHeader = Header;
                            Header = Header + "*";
                        }
                        else if (m_originalContent == value && IsDirty)
                        {
                            if (Header.EndsWith("*"))
                            {
                                Header = Header.Substring(0, Header.Length - 1);
                            }
                            IsDirty = false;
                        }
                    }
                    m_documentContent = value;
                    OnPropertyChanged("DocumentContent");
                }
            }
        }

        public SimpleCommand<KeyEventArgs> EditorKeyDown
        {
            get;
        }

        public SimpleCommand<KeyEventArgs> EditorKeyUp
        {
            get;
        }

        public SimpleCommand<EditIntellisenseArgs> IntellisenseDrillDown
        {
            get;
        }

        public SimpleCommand IntellisenseBoxClosed
        {
            get;
        }

        public ISyntaxEditorControl View
        {
            get;
            set;
        }

        public bool IsDirty
        {
            get;
            set;
        }

        public Error SelectedError
        {
            get;
            set;
        }        

        public List<CustomIntellisenseItem> IntellisenseItems
        {
            get
            {
                return m_intellisenseItems;
            }
            set
            {
                if (m_intellisenseItems != value)
                {
                    m_intellisenseItems = value;
                    OnPropertyChanged("IntellisenseItems");
                }
            }
        }

        public int IntellisensePopUpHeight
        {
            get
            {
                return m_IntellisensePopUpHeight;
            }
            private set
            {
                if (m_IntellisensePopUpHeight != value)
                {
                    m_IntellisensePopUpHeight = value;
                    OnPropertyChanged("IntellisensePopUpHeight");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void KeyDown(KeyEventArgs e)
        {
            // Only letters and top-row or keypad digits extend the prefix. The Key enum name is
            // appended, and FilterList compares it case-insensitively.
            if ((e.Key >= Key.A && e.Key <= Key.Z) || (e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                if (IntellisensePopUpHeight == 0)
                {
                    IntellisensePopUpHeight = 200;
                }

                m_currentIntellisenseText.Append(e.Key.ToString());
                
                // An empty current list is refiltered from the full or drill-down baseline, since
                // narrowing an empty list could never find matches again.
                if (IntellisenseItems.Count == 0)
                {
                    if (m_isDrillDown == true)
                    {
                        IntellisenseItems = FilterList(m_allDrillIntellisenseItems);
                    }
                    else
                    {
                        IntellisenseItems = FilterList(m_allIntellisenseItems);
                    }

                }
                else
                {
                    // Otherwise the already filtered list is narrowed further, because adding a
                    // character can only reduce the prefix matches.
                    IntellisenseItems = FilterList(IntellisenseItems);
                }
            }
            else if (e.Key == Key.OemPeriod)
            {
                // A period restarts the prefix but keeps the current list and popup height.
                m_currentIntellisenseText.Clear();
            }
            else if (e.Key == Key.Space)
            {
                m_currentIntellisenseText.Clear();
                // Space resets to a copy of the full list and hides the popup; m_isDrillDown is
                // left as it was.
                IntellisenseItems = new List<CustomIntellisenseItem>(m_allIntellisenseItems);
                IntellisensePopUpHeight = 0;
            }

            // After any key, a list with no entries sets the height to 0.
            if(IntellisenseItems.Count == 0)
            {
                IntellisensePopUpHeight = 0;
            }
        }

        private void KeyUp(KeyEventArgs e)
        {
            // Backspace is handled on key up, and KeyDown leaves the prefix alone for it. The
            // length guard ignores Backspace when no prefix has been typed.
            if (e.Key == Key.Back && m_currentIntellisenseText.Length >= 1)
            {
                m_currentIntellisenseText.Remove(m_currentIntellisenseText.Length - 1, 1);

                if(m_currentIntellisenseText.Length == 0)
                {
                    IntellisenseItems = new List<CustomIntellisenseItem>(m_isDrillDown ? m_allDrillIntellisenseItems : m_allIntellisenseItems);
                }
                else
                {
                    // Removing a character can widen the matches, so the list is refiltered from
                    // the baseline rather than from the narrowed list. Example: with items "sin"
                    // and "sqrt", the prefix "SI" shows only sin; a backspace to "S" brings sqrt
                    // back.
                    IntellisenseItems = new List<CustomIntellisenseItem>(m_isDrillDown ? FilterList(m_allDrillIntellisenseItems) : FilterList(m_allIntellisenseItems));
                }
            }
        }

        private void EditDrillDown(EditIntellisenseArgs e)
        {
            // A null source replaces the current list with an empty one and does not enter drill-down mode.
            if (e.ItemsSource == null)
            {
                IntellisenseItems = new List<CustomIntellisenseItem>();
                return;
            }
            // OfType keeps only CustomIntellisenseItem entries and drops any others.
            var items = new List<CustomIntellisenseItem>(e.ItemsSource.OfType<CustomIntellisenseItem>());

            m_allDrillIntellisenseItems = items;
            IntellisenseItems = items;
            m_isDrillDown = true;
        }

        private List<CustomIntellisenseItem> FilterList(List<CustomIntellisenseItem> allItems)
        {
            return new List<CustomIntellisenseItem>(                
                allItems.Where(x =>
                {
                    // An empty prefix matches every item.
                    return x.Text.StartsWith(m_currentIntellisenseText.ToString(), StringComparison.OrdinalIgnoreCase);
                }));
        }

        private void BoxClosed()
        {
            m_currentIntellisenseText.Clear();

            // Leaving drill-down keeps the drill-down list on display, and only outside drill-down
            // is the full list restored. The height is set back to 200 in both cases.
            if (m_isDrillDown)
            {
                m_isDrillDown = false;
            }
            else
            {
                IntellisenseItems = new List<CustomIntellisenseItem>(m_allIntellisenseItems);
            }
            IntellisensePopUpHeight = 200;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
