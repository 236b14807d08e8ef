using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;
using System.IO;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Represents an object that can save and load its own state by reading/writing directly from streams.
    /// </summary>
    public interface ICustomStorage
    {
        /// <summary>
        /// Gets a list of CustomStorage stream names
        /// </summary>
        IEnumerable<string> CustomStorageStreamNames { get; }

        /// <summary>
        /// Uses plain EventHandler, so subscribers receive only EventArgs and must read any changed
        /// state themselves.
        /// </summary>
        event EventHandler CustomStorageChanged;

        /// <summary>
        /// Called when a task has just been created.
        /// </summary>
        bool InitCustomStorage(Dictionary<string, Stream> streams);

        /// <summary>
        /// Loads this object from the provided stream, with access to all streams from some other object.
        /// </summary>
        /// <param name="streams">The streams.</param>
        /// <param name="newStreams">The streams.</param>
        /// <remarks>
        /// Generally, objects will only load data from a stream if a corresponding save has already happened.
        /// However to account for cases where corruption has occurred (which may happen during the save process),
        /// we allow objects to also look at other streams, such as the old versions.
        /// 
        /// If you do not understand why this is being done, simply ignore the other streams.
        /// </remarks>
        bool LoadCustomStorage(Dictionary<string, Stream> streams, Dictionary<string, Stream> newStreams);

        /// <summary>
        /// Saves this object to a stream.
        /// The stream is already gauranteed to be empty, but seeking is allowed if this is useful to you.
        /// </summary>
        bool SaveCustomStorage(Dictionary<string, Stream> streams);
    }
}
