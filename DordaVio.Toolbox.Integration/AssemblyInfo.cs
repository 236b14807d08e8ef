using System.Runtime.InteropServices;

#region Tbx Interface Assembly Attributes

[assembly: System.CLSCompliant(true)]
[assembly: ComVisible(true)]

#endregion
