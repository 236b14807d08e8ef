namespace DordaVio.Calibration
{
    /// <summary>
    /// This is the token resolver interface.
    /// </summary>
    /// <remarks>
    /// This interface should be implemented by every custom calibration
    /// that utilizes the calibration parser.
    /// </remarks>
    /// <devdoc>
    /// Obsolete 1/17/2017
    /// </devdoc>
    [System.Obsolete("DordaVio.Calibration.Parser.ITokenResolver should now be used")]
    public interface ITokenResolver
    {

        /// <summary>
        /// This method is called when a variable is being resolved, such as "m" in "m*x+b" 
        /// </summary>
        /// <param name="name">
        /// The variable being resolved, which will be checked for validity by the caller
        /// </param>
        /// <param name="node">
        /// an return MathNode that is represnts the variable contents, or null for defauled behavior
        /// </param>
        /// <returns>
        /// True if the node resolves to a variable
        /// </returns>
        /// <remarks>
        /// It is the responsiblity of this method to set the result node to
        /// null when no resolution occurs (returns false).
        /// </remarks>
        bool ResolveVariable(string name, out MathNode node);

        /// <summary>
        /// This method is called when a constant is being resolved, such as "PI" in "2*PI" 
        /// </summary>
        /// <param name="name">
        /// The constant being resolved, which will be checked for validity by the caller
        /// </param>
        /// <param name="node">
        /// an return MathNode that is represnts the constant, or null for defauled behavior
        /// </param>
        /// <returns>
        /// True if the node resolves to a constant
        /// </returns>
        bool ResolveConstant(string name, out MathNode node);

        /// <summary>
        /// This method is called when a channel is being resolved, such as "analog(id)" 
        /// </summary>
        /// <param name="name">
        /// The variable being declared, which will be checked for validity by the caller
        /// </param>
        /// <param name="node">
        /// an return MathNode that is represnts the channel read, or null for defauled behavior
        /// </param>
        /// <returns>
        /// True if the node resolves to a channel
        /// </returns>
        bool ResolveChannel(string name, out MathNode node);

        /// <summary>
        /// This method is called when a look up table is being resolved, such as "f" in "f(x,y)" 
        /// </summary>
        /// <param name="name">
        /// The name of the look up table being resolved, which will be checked for validity by the caller
        /// </param>
        /// <param name="dimensions">
        /// The dimensions of an empty look up table.
        /// </param>
        /// <param name="node">
        /// an return MathNode that is represnts the look up table, or null for defauled behavior
        /// </param>
        /// <returns>
        /// True if the node resolves to a look up table
        /// </returns>
        bool ResolveLookupTable(string name, int dimensions, out MathNode node);

    }

}
