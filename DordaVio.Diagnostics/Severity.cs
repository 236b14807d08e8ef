/*
 * Log entry levels; XmlLogWriter skips Debug entries unless LogDebugEntries is set.
 */
namespace DordaVio.Diagnostics
{
	public enum Severity
	{
		Critical,
		Error,
		Warning,
		Information,
		Debug
	}
}
