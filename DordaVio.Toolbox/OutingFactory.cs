using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;
using System.IO;

namespace DordaVio.Toolbox
{
	/// <summary>
    /// The <b>OutingFactory</b> class implements all the fuctionality required 
    /// to instantiate an <see cref="Outing">Outing</see> object from a supported source.
	/// </summary>
    public class OutingFactory : DataAnalysis.OutingFactory
	{
        private ITbxNewOutingFactory5 m_nativeOF;
        private ReadOnlyCollection<OutingFileType> m_aTypes;

		public OutingFactory()
		{
            m_nativeOF = (ITbxNewOutingFactory5)new Integration.Native.OutingFactoryClass();            
		}

		protected override void Dispose(bool disposing)
		{
            try
            {
                if (m_nativeOF != null)
                {
                    if (Marshal.IsComObject(m_nativeOF))
                        Marshal.ReleaseComObject(m_nativeOF);

                    m_nativeOF = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        
        /// <summary>
        /// Dispose(false) still releases the native factory, because releasing a COM wrapper does
        /// not depend on the disposing flag.
        /// </summary>
        ~OutingFactory() { Dispose(false); }
        
        /// <summary>
        /// This function can be used to override the computer's default outing factory list
        /// </summary>
        /// <param name="factoryGuids">List of outing factory identification strings</param>
        /// <returns>True if successful</returns>
        public bool ConfigureFactories(IEnumerable<System.Guid> factoryGuids)
        {
            // Each Guid is sent in the braced "B" format, 38 characters with braces and hyphens. A
            // null factoryGuids throws ArgumentNullException from Select.
            IEnumerable<string> sGuids = factoryGuids.Select(guid => guid.ToString("B"));
            return HResults.Succeeded(m_nativeOF.ConfigureFactories(sGuids.ToArray()));
        }
		/// <summary>
		/// Represents the outing file types that can be resolved by this factory.
		/// </summary>
		/// <value>An <see cref="ReadOnlyCollection&lt;OutingFileType&gt;">ReadOnlyCollection&lt;OutingFileType&gt;</see> object.</value>
		public override ReadOnlyCollection<OutingFileType> Types
		{
			get
			{
                // The list is read from the native factory on first access only and then cached. A
                // later ConfigureFactories call does not rebuild it.
                if(m_aTypes == null)
                {
                    List<OutingFileType> supportedTypes = new List<OutingFileType>();
                    Integration.Native.TbxFileType[] aNativeTypes;
                    // If the native call fails, the cached list is empty rather than null, and it
                    // stays empty.
                    if(HResults.Succeeded(m_nativeOF.GetSupportedFileTypes(out aNativeTypes)))
                    {
                        foreach(Integration.Native.TbxFileType aType in aNativeTypes)
                            supportedTypes.Add(new OutingFileType(aType.strFileExtension, aType.strTypeDescription, new Guid(aType.strTypeGUID)));
                    }
                    m_aTypes = new ReadOnlyCollection<OutingFileType>(supportedTypes);
                }

                return m_aTypes;
			}
		}
        /// <summary>
        /// Gets an outing whose source is supported by this factory.  The correct type of Outing 
        /// class object will be created depending on the outing source and registered outing factory. 
        /// <p></p>
        /// <p>As data sources may not release exclusive locks on source data until the outing object 
        /// is disposed, it is imperative that outing object's are correctly disposed after use. Failure 
        /// to do so may prevent other applications (such as a source's acqusition application) accessing 
        /// the source.</p>
        /// </summary>
        /// <param name="fileName">The source of the outing.</param>
        /// <returns>An Outing object that represents the outing located @ source, or null if the outing source is not supported.</returns>
        public override Outing GetOuting(string fileName)
        {
            return GetOuting(fileName, false);
        }
        /// <summary>
        /// Gets an outing whose source is supported by this factory.  The correct type of Outing 
        /// class object will be created depending on the outing source and registered outing factory. 
        /// <p></p>
        /// <p>As data sources may not release exclusive locks on source data until the outing object 
        /// is disposed, it is imperative that outing object's are correctly disposed after use. Failure 
        /// to do so may prevent other applications (such as a source's acqusition application) accessing 
        /// the source.</p>
        /// </summary>
        /// <param name="fileName">The source of the outing.</param>
        /// <param name="replaceProperties">The new outing's properties will be a merge of the
        /// outing's underlying properties and the GetOuting generated properties (defaults generated
        /// by the outing factory). Setting this value to true will discard any underlying properties.</param>
        /// <returns>An Outing object that represents the outing located @ source, or null if the outing source is not supported.</returns>
        public override Outing GetOuting(string fileName, bool replaceProperties)
        {
            // Returns null for a null or empty name, a name without an extension, or an extension
            // that no supported type claims.
            Outing outing = null;
            if(!string.IsNullOrEmpty(fileName))
            {
                String sExt = Path.GetExtension(fileName);
                if(!string.IsNullOrEmpty(sExt))
                {
                    // Path.GetExtension keeps the leading dot, so "run.abc" gives ".abc". The
                    // comparison below expects "abc".
                    sExt = sExt.Remove(0, 1); //get rid of the .

                    foreach (OutingFileType typeDescr in Types)                     
                    {
                        // The comparison ignores case. If several types share an extension, the
                        // first one in Types wins.
                        if (string.Compare(typeDescr.FileExtension, sExt, true) == 0)
                        {
                            outing = GetOuting(fileName, typeDescr.Guid, replaceProperties);
                            break;
                        }
                    }
                }
            }
            return outing;
        }
        /// <summary>
        /// Gets an outing whose source is supported by this factory.  The correct type of Outing 
        /// class object will be created depending on the outing source and registered outing factory. 
        /// <p></p>
        /// <p>As data sources may not release exclusive locks on source data until the outing object 
        /// is disposed, it is imperative that outing object's are correctly disposed after use. Failure 
        /// to do so may prevent other applications (such as a source's acqusition application) accessing 
        /// the source.</p>
        /// </summary>
        /// <param name="source">The source of the outing.</param>
        /// <param name="type">The type of source, e.g. RFM outing or a SigScan music file etc.</param>
        /// <returns>An Outing object that represents the outing located @ source, or null if the outing source is not supported.</returns>
        public override Outing GetOuting(string source, Guid type)
        {
            return GetOuting(source, type, false);
        }
        /// <summary>
        /// Gets an outing whose source is supported by this factory.  The correct type of Outing 
        /// class object will be created depending on the outing source and registered outing factory. 
        /// <p></p>
        /// <p>As data sources may not release exclusive locks on source data until the outing object 
        /// is disposed, it is imperative that outing object's are correctly disposed after use. Failure 
        /// to do so may prevent other applications (such as a source's acqusition application) accessing 
        /// the source.</p>
        /// </summary>
        /// <param name="source">The source of the outing.</param>
        /// <param name="type">The type of source, e.g. RFM outing or a SigScan music file etc.</param>
        /// <param name="replaceProperties">The new outing's properties will be a merge of the
        /// outing's underlying properties and the GetOuting generated properties (defaults generated
        /// by the outing factory). Setting this value to true will discard any underlying properties.</param>
        /// <returns>An Outing object that represents the outing located @ source, or null if the outing source is not supported.</returns>
        public override Outing GetOuting(string source, Guid type, bool replaceProperties)
        {
            // Asks the native factory for exactly one source, and on success uses the first
            // element of the returned array.
            Outing outing = null;
            ITbxOuting2[] aPiOutings = null;
            string[] aSource = new string[] { source };
            if(HResults.Succeeded(m_nativeOF.GetOuting2(false, replaceProperties, type.ToString("B"), ref aSource, out aPiOutings)))
            {
                ITbxOuting2 piOuting = aPiOutings[0];
                // Only outings exposing ITbxOuting4 are wrapped; anything else gives null even
                // though the native call succeeded. Realtime outings are tested first so they get
                // the more specific wrapper.
                if(piOuting is ITbxOuting4)    
                {
                    if(piOuting is ITbxRealtimeOuting2)
                        outing = new TbxRealtimeOuting(null, (ITbxOuting4)piOuting);
                    else
                        outing = new TbxOuting(null, (ITbxOuting4)piOuting);
                }
            }

            return outing;
        }
	}
}
