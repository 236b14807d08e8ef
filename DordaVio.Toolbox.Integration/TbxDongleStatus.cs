/*
 * Stands in the type hierarchy as a DongleStatus that can never be used: the Obsolete attribute
 * with error set to true turns any reference to it into a compile error, the constructor throws,
 * and every property throws NotSupportedException pointing callers to TbxLicensing.
 */
using System;
using DordaVio.Toolbox.Integration.Native;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration
{
    [Obsolete("TbxLicensing should be used", true)]
    internal sealed class TbxDongleStatus : DordaVio.DataAnalysis.DongleStatus
    {
        internal TbxDongleStatus()
        {
            throw new NotSupportedException("TbxLicensing should be used");
        }

        /// <summary>
        /// Only forwards to the base; no instance can reach here because the constructor always
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
         
        ~TbxDongleStatus()
        {
            this.Dispose(false); 
        }
        
        public override string ExpiryStatusMessage
        {
            get { throw new NotSupportedException("TbxLicensing should be used"); }
        }

        public override string WarningMessage
        {
            get { throw new NotSupportedException("TbxLicensing should be used"); }
        }

        public override DongleState State
        {
            get { throw new NotSupportedException("TbxLicensing should be used"); }
        }

        public override string Caption
        {
            get { throw new NotSupportedException("TbxLicensing should be used"); }
        }

        public override int ExpiryDays
        {
            get { throw new NotSupportedException("TbxLicensing should be used"); }
        }

        public override bool Realtime
        {
            get { throw new NotSupportedException("TbxLicensing should be used"); }
        }
    }
}
