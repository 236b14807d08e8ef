namespace DordaVio.Xml
{
    using System;

    /// <summary>
    /// this interface defines hooks that a binding list should implement in order
    /// to participate in xml binding.  The main route is the binding is usually
    /// to trigger the xml state and send notifications when certain events occur.
    /// </summary>
    /// <typeparam name="MEMBER">the member type of the list</typeparam>
    public interface IXPathBindingList<MEMBER>
    {

        /// <summary>
        /// add a new member of this type - matches windows form conventions
        /// </summary>
        /// <typeparam name="T">A subtype of MEMBER to add</typeparam>
        /// <returns>the added member</returns>
        T AddNew<T>() where T : MEMBER;

        /// <summary>
        /// add a new member of this type - matches windows form conventions
        /// </summary>
        /// <param name="t">the element type to add</param>
        /// <returns>the added member</returns>
        MEMBER AddNew(Type t);
    }

}
