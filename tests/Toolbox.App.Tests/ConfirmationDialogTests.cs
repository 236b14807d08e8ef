/*
 * Tests that a confirmation question asked from inside a dialog action keeps its own message and
 * buttons after that action returns. Dialog builds the view model without its constructor and sets
 * Actions and the private m_allActions list by reflection. The private Execute and Cancel methods
 * are then invoked by reflection, as the dialog's buttons would invoke them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Qualefen.Toolbox.ViewModels;
using Xunit;

namespace Toolbox.App.Tests
{
    /// <summary>
    /// The application's one confirmation dialog, asked again from the action the user chose, as
    /// the track editor's Save asks whether to replace a track.
    /// </summary>
    public class ConfirmationDialogTests
    {
        /// <summary>
        /// Selects private instance members, for m_allActions, Execute and Cancel.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// The constructor hooks the WPF application's closing, which Mono lacks, so the dialog's
        /// lists are made here as the constructor makes them.
        /// </summary>
        private static ConfirmationDialogViewModel Dialog()
        {
            // GetUninitializedObject skips every constructor and field initializer, so each field
            // starts null until it is set below.
            var dialog = (ConfirmationDialogViewModel)FormatterServices.GetUninitializedObject(typeof(ConfirmationDialogViewModel));
            typeof(ConfirmationDialogViewModel).GetProperty("Actions").SetValue(dialog, new ObservableCollection<ConfirmationAction>());
            typeof(ConfirmationDialogViewModel).GetField("m_allActions", Members).SetValue(dialog, new List<ConfirmationAction>());
            return dialog;
        }

        private static ConfirmationAction[] Replace()
        {
            return new[] { new ConfirmationAction { ButtonContent = "Replace" }, new ConfirmationAction { ButtonContent = "Cancel", IsCancel = true } };
        }

        [Fact]
        public void AQuestionAskedByTheChosenActionKeepsItsButtons()
        {
            ConfirmationDialogViewModel dialog = Dialog();
            // Save's action asks a second question while the first one is still showing.
            var save = new ConfirmationAction { ButtonContent = "Save", Action = () => dialog.ConfirmOperation("Replace", "Replace the track?", Replace()) };
            dialog.ConfirmOperation("Close", "Save changes?", new[] { save, new ConfirmationAction { ButtonContent = "Cancel", IsCancel = true } });

            // Execute is expected to run save's Action; the asserts check that the dialog then
            // shows the replace question and that it is not cleared once the action returns.
            typeof(ConfirmationDialogViewModel).GetMethod("Execute", Members).Invoke(dialog, new object[] { save });

            Assert.Equal("Replace the track?", dialog.Message);
            Assert.Equal(new[] { "Replace", "Cancel" }, dialog.Actions.Select(a => (string)a.ButtonContent));
        }

        [Fact]
        public void AQuestionAskedByTheCancelActionKeepsItsButtons()
        {
            ConfirmationDialogViewModel dialog = Dialog();
            var back = new ConfirmationAction { ButtonContent = "Back", IsCancel = true, Action = () => dialog.ConfirmOperation("Replace", "Replace the track?", Replace()) };
            dialog.ConfirmOperation("Close", "Save changes?", new[] { new ConfirmationAction { ButtonContent = "Save" }, back });

            // Cancel is expected to run the action marked IsCancel, here back, whose Action asks
            // the replace question.
            typeof(ConfirmationDialogViewModel).GetMethod("Cancel", Members).Invoke(dialog, null);

            Assert.Equal("Replace the track?", dialog.Message);
            Assert.Equal(new[] { "Replace", "Cancel" }, dialog.Actions.Select(a => (string)a.ButtonContent));
        }
    }
}
