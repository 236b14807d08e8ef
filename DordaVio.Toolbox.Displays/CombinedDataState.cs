namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// The state of an item over all the data selections that offer it: cyclic as soon as one
    /// reports a cycle, partly undefined when some define it and some do not.
    /// </summary>
    public enum CombinedDataState
    {
        Cyclic,
        Undefined,
        PartUndefined,
        Defined,
        Full
    }
}
