/*
 * Checks DordaVio.Forms helpers: ComboBoxBinding filling a combo box from a bound enum,
 * EnumDisplayNameConverter mapping enum members to and from Description text, the CsControl
 * editor's dirty flag, and the exception text from ApplicationExceptionHelper. The binding tests
 * add the binding, then show the form so the control is created and the binding can complete.
 * Descendants walks a control tree to find the editor's text box.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DordaVio.Forms;
using Xunit;

namespace DordaVio.Forms.Tests
{
    public class FormsTests
    {
        /// <summary>
        /// The attribute makes TypeDescriptor.GetConverter return this converter for Usage. Both
        /// has no Description, so it is shown by its member name.
        /// </summary>
        [TypeConverter(typeof(EnumDisplayNameConverter))]
        public enum Usage
        {
            [Description("This Workbook")]
            ThisWorkbook,

            [Description("All Workbooks")]
            AllWorkbooks,

            Both
        }

        public class Settings
        {
            public Usage Usage { get; set; }

            public string Name { get; set; }
        }

        [Fact]
        public void ComboBoxBindingFillsTheBoxWithTheDisplayNamesOfTheBoundEnum()
        {
            Settings settings = new Settings { Usage = Usage.AllWorkbooks };
            using (Form form = new Form())
            {
                ComboBox box = new ComboBox();
                form.Controls.Add(box);
                ComboBoxBinding binding = new ComboBoxBinding("Text", settings, "Usage");
                // Mono's Binding constructor drops its formattingEnabled argument (.NET keeps it), and
                // only a formatting binding reports BindingComplete.
                binding.FormattingEnabled = true;
                box.DataBindings.Add(binding);
                // Showing the form lets the binding complete. ComboBoxBinding then fills the items
                // in the enum's declaration order, using display names.
                form.Show();

                Assert.Equal(new[] { "This Workbook", "All Workbooks", "Both" }, box.Items.Cast<string>());
            }
        }

        [Fact]
        public void ComboBoxBindingToAStringPropertyLeavesTheBoxEmptyAndShowsTheValue()
        {
            Settings settings = new Settings { Name = "Snetterton" };
            using (Form form = new Form())
            {
                ComboBox box = new ComboBox();
                form.Controls.Add(box);
                ComboBoxBinding binding = new ComboBoxBinding("Text", settings, "Name");
                binding.FormattingEnabled = true;
                box.DataBindings.Add(binding);
                form.Show();

                // A string property has no set of values to list, so the box stays empty and only
                // displays the bound text.
                Assert.Empty(box.Items);
                Assert.Equal("Snetterton", box.Text);
            }
        }

        [Fact]
        public void EnumDisplayNameConverterReadsDescriptionsAndNamesBack()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Usage));
            // Description text converts back to its member, and a member without a Description
            // converts both ways by its own name.
            Assert.Equal(Usage.ThisWorkbook, converter.ConvertFromString("This Workbook"));
            Assert.Equal(Usage.Both, converter.ConvertFromString("Both"));
            Assert.Equal("Both", converter.ConvertToString(Usage.Both));
        }

        [Fact]
        public void CsControlIsDirtyAfterTypingUntilMarkedCleanAndAgainWhenUndoneBeyondTheMark()
        {
            using (CsControl control = new CsControl())
            {
                // Text set through EditorText is the starting point, so the control starts clean.
                control.EditorText = "class Script {}";
                Assert.False(control.IsDirty());

                TextBox editor = Descendants(control).OfType<TextBox>().Single();
                // Replacing the text box's selection edits the text as typing would and makes the
                // control dirty.
                editor.SelectedText = "// typed\r\n";
                Assert.True(control.IsDirty());

                control.MarkClean();
                Assert.False(control.IsDirty());

                ((QWhale.Editor.SyntaxEdit)editor).Source.Undo();
                Assert.True(control.IsDirty());

                // Once read-only, the control reports not dirty despite the changed text.
                control.Readonly = true;
                Assert.False(control.IsDirty());
            }
        }

        [Fact]
        public void ExceptionStringListsEachInnerExceptionThenNull()
        {
            string text = ApplicationExceptionHelper.BuildExceptionString(new InvalidOperationException("outer", new ArgumentException("inner")));

            // The outer exception's type and message come first. Each inner exception follows
            // under "Inner Exception:", and the chain ends with "Inner Exception:" followed by
            // null once no inner exception is left.
            Assert.StartsWith("Exception: System.InvalidOperationException\nouter\n\n", text);
            Assert.Contains("\n\nInner Exception: System.ArgumentException\ninner\n\n", text);
            Assert.EndsWith("\n\nInner Exception:\nnull", text);
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
        {
            // Depth first, with each child returned before its own descendants; the recursion
            // yields lazily.
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
