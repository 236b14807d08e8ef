/*
 * Lets the Windows Forms designer expand XPathBinding in the property grid and write it into
 * generated code as a constructor call.
 */
using System;

using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace DordaVio.Xml
{
    class XPathBindingConverter : ExpandableObjectConverter
    {
        public XPathBindingConverter()
        {
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            // Reporting InstanceDescriptor support is what makes the code serializer ask ConvertTo
            // for a constructor description.
            if (destType == typeof(InstanceDescriptor))
            {
                return true;
            }
            return base.CanConvertTo(context, destType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo info, object value, Type destType)
        {
            object result;
            if (destType == typeof(InstanceDescriptor))
            {
                // Argument values follow the constructor's parameter order, and Control is not
                // written because EndInit assigns it at load; the final true marks the description
                // complete, so no property setters follow the constructor call.
                XPathBinding binding = value as XPathBinding;
                result = new InstanceDescriptor(
                    typeof(XPathBinding).GetConstructor(new Type[] { typeof(string), typeof(string), typeof(DataSourceUpdateMode), typeof(bool), typeof(string) }),
                    new object[] { binding.BoundProperty, binding.XPath, binding.UpdateMode, binding.AutoFillItems, binding.FormatString },
                    true);
            }
            else
            {
                result = base.ConvertTo(context, info, value, destType);
            }
            return result;
        }
    }
}
