namespace DordaVio
{
    /// <summary>
    /// Windows known folders that <see cref="Folders.GetKnownFolderPath(KnownFolder)"/> resolves; each
    /// value carries its KNOWNFOLDERID from KnownFolders.h.
    /// </summary>
    public enum KnownFolder
    {
        [KnownFolder("FDD39AD0-238F-46AF-ADB4-6C85480369C7")]
        Documents
    }
}
