/*
 * Edits a comparison against one entry of a bit field on a status channel. The channel named by
 * Comparison.Channel is looked up among the owning definitions' ADM channels, and its
 * StatusChannelDefinition is cached; that definition maps bit-field names to BitFieldDefinition
 * objects keyed by entry name. BitFields and BitFieldEntries list the known names and append the
 * current value when it is unknown, so it stays visible. Model change events re-resolve the
 * channel, replace unknown names and revalidate, setting NameNotFound errors on the matching
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Monitoring;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
    internal class BitFieldComparisonViewModel : ViewModelBase
    {
        /// <summary>
        /// Used to reach the owning definitions' ADM channel list when resolving
        /// Comparison.Channel.
        /// </summary>
        private ComparisonConditionViewModel m_parentComparisonCondition;

        public BitFieldComparisonViewModel(ComparisonConditionViewModel parent, BitFieldComparison comparison, Boolean showResultView) : base(comparison)
        {
            m_parentComparisonCondition = parent;
            Comparison = comparison;
            Comparison.BitFieldChanged += Comparison_BitFieldChanged;
            Comparison.BitFieldEntryChanged += Comparison_BitFieldEntryChanged;
            Comparison.ChannelChanged += Comparison_ChannelChanged;
            ShowResultView = showResultView;
            // The channel definition must be resolved before Validate, which checks names against
            // it.
            ObtainStatusChannelDefinition();
            Validate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Comparison.BitFieldChanged -= Comparison_BitFieldChanged;
                Comparison.BitFieldEntryChanged -= Comparison_BitFieldEntryChanged;
                Comparison.ChannelChanged -= Comparison_ChannelChanged;
            }
            base.Dispose(disposing);
        }

        public BitFieldComparison Comparison { get; private set; }

        public Boolean ShowResultView { get; private set; }

        public StatusChannelDefinition StatusChannelDefinition { get; private set; }

        public IEnumerable<String> BitFields
        {
            get { return GetBitFields(true); }
        }

        public IEnumerable<String> BitFieldEntries
        {
            get { return GetBitFieldEntries(true); }
        }

        /// <summary>
        /// With addCurrentIfNotFound true, an unknown non-empty current name is appended after the
        /// known ones: keys A, B and current X yield A, B, X. With false, or with an empty current
        /// name, only the keys are returned, so without a channel definition the result is just the
        /// appended current name, if any.
        /// </summary>
        private IEnumerable<String> GetBitFields(Boolean addCurrentIfNotFound)
        {
            String current = Comparison.BitField;
            Boolean foundCurrent = (!addCurrentIfNotFound || String.IsNullOrEmpty(current));
            if (StatusChannelDefinition != null)
            {
                foreach (var channel in StatusChannelDefinition.Keys)
                {
                    foundCurrent |= (channel == current);
                    yield return channel;
                }
            }
            if (!foundCurrent) yield return current;
        }

        private IEnumerable<String> GetBitFieldEntries(Boolean addCurrentIfNotFound)
        {
            String current = Comparison.BitFieldEntry;
            Boolean foundCurrent = (!addCurrentIfNotFound || String.IsNullOrEmpty(current));
            BitFieldDefinition field;
            // Entries come from the bit field named by Comparison.BitField; if that field is
            // unknown, only the current entry can be returned.
            if ((StatusChannelDefinition != null) && StatusChannelDefinition.TryGetValue(Comparison.BitField, out field))
            {
                foreach (var entry in field.Keys)
                {
                    foundCurrent |= (entry == current);
                    yield return entry;
                }
            }
            if (!foundCurrent) yield return current;
        }

        private void Comparison_ChannelChanged(object sender, EventArgs e)
        {
            // Names are corrected against the newly resolved definition before validating and
            // re-announcing both lists.
            ObtainStatusChannelDefinition();
            UpdateComparisonIfNamesNotFound();
            Validate();
            OnPropertyChanged("BitFields");
            OnPropertyChanged("BitFieldEntries");
        }

        private void ObtainStatusChannelDefinition()
        {
            // An empty channel name skips the lookup; SingleOrDefault returns null for no match
            // and throws if two channels share the name.
            var channel =
                (!String.IsNullOrEmpty(Comparison.Channel))
                    ? m_parentComparisonCondition.Definitions.ADM.Channels.SingleOrDefault(
                        c => c.Name.Name == Comparison.Channel)
                    : null;
            StatusChannelDefinition = (channel != null) ? channel.StatusChannelDefinition : null;
        }

        /// <summary>
        /// Does nothing while the channel is unresolved. An unknown bit field is replaced by the
        /// first known one, or by empty if there are none; e.g. keys A, B and BitField Z give A.
        /// The entry is corrected only when the bit field was already valid.
        /// </summary>
        private void UpdateComparisonIfNamesNotFound()
        {
            if (StatusChannelDefinition != null)
            {
                var bitFields = GetBitFields(false);
                if (!bitFields.Contains(Comparison.BitField))
                {
                    Comparison.BitField = bitFields.FirstOrDefault() ?? String.Empty;
                }
                else
                {
                    var bitFieldEntries = GetBitFieldEntries(false);
                    if (!bitFieldEntries.Contains(Comparison.BitFieldEntry))
                    {
                        Comparison.BitFieldEntry = bitFieldEntries.FirstOrDefault() ?? String.Empty;
                    }
                }
            }
        }

        private void Validate()
        {
            // Stale errors are cleared first, so a name that has become valid loses its error.
            ClearPropertyError("Comparison");
            ClearPropertyError("BitFields");
            ClearPropertyError("BitFieldEntries");
            // Empty names are not errors. An unknown channel marks Comparison, an unknown bit
            // field marks BitFields, and an unknown entry, checked only under a known field, marks
            // BitFieldEntries.
            if (!string.IsNullOrEmpty(Comparison.Channel))
            {
                if (StatusChannelDefinition != null)
                {
                    if (!string.IsNullOrEmpty(Comparison.BitField))
                    {
                        var bitFields = GetBitFields(false);
                        if (!bitFields.Contains(Comparison.BitField))
                        {
                            SetPropertyError("BitFields", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NameNotFound);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Comparison.BitFieldEntry))
                            {
                                var bitFieldEntries = GetBitFieldEntries(false);
                                if (!bitFieldEntries.Contains(Comparison.BitFieldEntry))
                                {
                                    SetPropertyError("BitFieldEntries", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NameNotFound);
                                }
                            }
                        }
                    }
                }
                else
                {
                    SetPropertyError("Comparison", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NameNotFound);
                }
            }
        }

        private void Comparison_BitFieldChanged(object sender, EventArgs e)
        {
            // Any bit-field change resets the entry to the new field's first entry, or to empty
            // when the field is unknown or has no entries.
            Comparison.BitFieldEntry = GetBitFieldEntries(false).FirstOrDefault() ?? String.Empty;
            OnPropertyChanged("BitFieldEntries");
            Validate();
        }

        private void Comparison_BitFieldEntryChanged(object sender, EventArgs e)
        {
            Validate();
        }
    }
}
