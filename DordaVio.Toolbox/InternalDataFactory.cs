/*
 * A DataFactory whose contents can be replaced in one call from inside the assembly and whose
 * items follow its DataSelection. A new selection is pushed to each item that is a DataProvider,
 * and a null selection empties the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    public class InternalDataFactory<TKey, TValue, TData> : DataFactory<TKey, TValue, TData>
        where TKey : IComparable<TKey>, IEquatable<TKey>
        where TValue : IData<TKey, TData>
    {
        /// <summary>
        /// Replaces all items. Existing ones are cleared even when items is empty, and in that case
        /// Add is skipped.
        /// </summary>
        internal void CreateItems(List<KeyValuePair> items)
        {
            // Clear the data factory
            Clear();

            if (items.Count > 0)
            {
                Add(items.ToArray());
            }
        }

        /// <summary>
        /// Base handling runs first. Items that are not DataProviders are left alone, and when the
        /// selection becomes null every item is removed.
        /// </summary>
        protected override void OnDataSelectionChanged(EventArgs e)
        {
            base.OnDataSelectionChanged(e);

            if (DataSelection != null)
            {
                // Update the data selection on the factories.
                foreach (TKey key in Keys)
                {
                    DataProvider dataProv = Find(key) as DataProvider;

                    if (dataProv != null)
                    {
                        dataProv.DataSelection = DataSelection;
                    }
                }
            }
            else
            {
                // Clear all the wrappers
                Clear();
            }
        }
    }
}
