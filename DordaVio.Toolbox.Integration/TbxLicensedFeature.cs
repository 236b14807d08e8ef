/*
 * Holds one licensed feature's name and expiry date, fixed by the internal constructor that
 * TbxLicensing uses and exposed through read-only overrides.
 */
#region Using Directives

using System;
using DordaVio.DataAnalysis;

#endregion

namespace DordaVio.Toolbox.Integration
{
  /// <summary>
  /// LicensedFeature implementation
  /// </summary>
  public sealed class TbxLicensedFeature :
    LicensedFeature
  {
    private DateTime m_expiryDate;
    private string m_name;

    /// <summary>
    /// Both values are stored as given, with no checks.
    /// </summary>
    internal TbxLicensedFeature(DateTime expiryDate, string name)
    {
      m_expiryDate = expiryDate;
      m_name = name;
    }

    #region ILicensedFeature

    public override DateTime ExpiryDate
    {
      get 
      { 
        return m_expiryDate;
      }
    }

    public override string Name
    {
      get 
      { 
        return m_name; 
      }
    }

    #endregion
  }
}
