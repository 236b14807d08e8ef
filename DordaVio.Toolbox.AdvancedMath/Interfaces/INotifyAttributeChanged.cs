/*
 * Lets an object announce an attribute update carrying UpdatedAttributeInfo.
 */
using System;

namespace DordaVio.Toolbox.AdvancedMath.Interfaces
{
    public interface INotifyAttributeChanged
    {
        event EventHandler<UpdatedAttributeInfo> AttributeChanged;
    }
}
