using System.Collections.Generic;

namespace Qualefen.SoftwareLicensing.Configuration.Models
{
    /// <summary>
    /// Describes the result of comparing two subscription snapshots.
    /// </summary>
    public class SubscriptionSnapshotComparison
    {
        /// <summary>
        /// The lists are filled only through the internal Add methods, so outside callers see
        /// read-only sequences.
        /// </summary>
        private readonly List<string> m_addedSubscriptionIds;
        private readonly List<string> m_removedSubscriptionIds;
        private readonly List<string> m_changedSubscriptionIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionSnapshotComparison"/> class.
        /// </summary>
        public SubscriptionSnapshotComparison()
        {
            m_addedSubscriptionIds = new List<string>();
            m_removedSubscriptionIds = new List<string>();
            m_changedSubscriptionIds = new List<string>();
            // ChangeType starts as None and flags are OR-ed in as differences are found, so
            // HasChanges stays false until one is recorded.
            ChangeType = SubscriptionChangeType.None;
        }

        /// <summary>
        /// Gets the subscription IDs that were added.
        /// </summary>
        public IEnumerable<string> AddedSubscriptionIds => m_addedSubscriptionIds;

        /// <summary>
        /// Gets the subscription IDs that were removed.
        /// </summary>
        public IEnumerable<string> RemovedSubscriptionIds => m_removedSubscriptionIds;

        /// <summary>
        /// Gets the subscription IDs that had status changes.
        /// </summary>
        public IEnumerable<string> ChangedSubscriptionIds => m_changedSubscriptionIds;

        /// <summary>
        /// Gets the type of change(s) detected.
        /// </summary>
        public SubscriptionChangeType ChangeType { get; set; }

        /// <summary>
        /// Gets or sets whether billing status changed.
        /// </summary>
        public bool BillingStatusChanged { get; set; }

        /// <summary>
        /// Gets or sets whether there were previous billing issues.
        /// </summary>
        public bool PreviousHasBillingIssues { get; set; }

        /// <summary>
        /// Gets or sets whether there are current billing issues.
        /// </summary>
        public bool CurrentHasBillingIssues { get; set; }

        /// <summary>
        /// Checks if any changes were detected.
        /// </summary>
        public bool HasChanges => ChangeType != SubscriptionChangeType.None;

        /// <summary>
        /// Gets all subscription IDs affected by changes.
        /// </summary>
        public IEnumerable<string> AllAffectedSubscriptionIds
        {
            // A new set is built on every read, so an ID listed as both added and changed appears
            // once and the order is not kept.
            get
            {
                var allIds = new HashSet<string>(AddedSubscriptionIds);
                foreach (var id in RemovedSubscriptionIds)
                    allIds.Add(id);
                foreach (var id in ChangedSubscriptionIds)
                    allIds.Add(id);
                return allIds;
            }
        }

        internal void AddAddedSubscriptionId(string id)
        {
            m_addedSubscriptionIds.Add(id);
        }

        /// <summary>
        /// Used when there is no earlier snapshot, so every current ID is reported as added at
        /// once.
        /// </summary>
        internal void AddAddedSubscriptionIds(IEnumerable<string> ids)
        {
            m_addedSubscriptionIds.AddRange(ids);
        }

        internal void AddRemovedSubscriptionId(string id)
        {
            m_removedSubscriptionIds.Add(id);
        }

        internal void AddChangedSubscriptionId(string id)
        {
            // No duplicate check is made here; callers test ChangedSubscriptionIds before adding a
            // second time.
            m_changedSubscriptionIds.Add(id);
        }
    }
}
