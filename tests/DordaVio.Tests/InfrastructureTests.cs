using System.ComponentModel;
using Xunit;

namespace DordaVio.Tests
{
    public class InfrastructureTests
    {
        public class Settings
        {
            public int Rate { get; set; } = 5;
            public string Name { get; set; } = "bench";
        }

        [Fact]
        public void ListedPropertiesBecomeReadOnlyForThePropertyGrid()
        {
            Settings settings = new Settings();
            ICustomTypeDescriptor parent = TypeDescriptor.GetProvider(settings).GetTypeDescriptor(settings);
            PropertyDescriptorCollection properties = new MakeReadOnlyTypeDescriptor(parent, new[] { "Rate" }).GetProperties(null);

            Assert.True(properties["Rate"].IsReadOnly);
            Assert.True(((ReadOnlyAttribute)properties["Rate"].Attributes[typeof(ReadOnlyAttribute)]).IsReadOnly);
            Assert.Equal(5, properties["Rate"].GetValue(settings));
            Assert.False(properties["Name"].IsReadOnly);
        }
    }
}
