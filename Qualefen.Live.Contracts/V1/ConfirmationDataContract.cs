/*
 * Holds confirmation values in a string dictionary, which can be copied from a query string.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Qualefen.Live.Contracts.V1
{
    public class ConfirmationDataContract
    {
        public ConfirmationDataContract()
        {
            Data = new Dictionary<string, string>();
        }
        /// <summary>
        /// Chaining to this() creates Data before the loop writes into it.
        /// </summary>
        public ConfirmationDataContract(NameValueCollection queryString) : this()
        {
            for (int i = 0; i < queryString.Count; i++)
            {
                // Assigning through the indexer means a repeated key overwrites rather than
                // throws.
                this.Data[queryString.Keys[i]] = queryString[i];
            }
        }

        public Dictionary<string, string> Data { get; set; }
    }
}
