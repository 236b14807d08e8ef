using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Controls.Definitions
{
    /// <summary>
    /// The root of a definitions tree: the named definitions of one tool (enumerated in the order
    /// they are persisted) and the ADM their channels and metrics come from.
    /// </summary>
    public abstract class Definitions : PersistableElement, IPersistenceRootElement, IEnumerable<Definition>
    {
        protected Definitions()
            : base(null)
        {
        }

        public ADM ADM { get; set; }

        protected abstract IEnumerable<Definition> AllDefinitions { get; }

        public override bool HasErrors
        {
            get { return base.HasErrors || AllDefinitions.Any(d => d.HasErrors); }
        }

        public event EventHandler PersistedStateChanged;

        public override void FirePersistedStateChanged()
        {
            PersistedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes every definition.
        /// </summary>
        public abstract void Clear();

        public IEnumerator<Definition> GetEnumerator()
        {
            return AllDefinitions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
