/*
 * Fails if any public static string property of Resources is null or empty, reading each by
 * reflection and naming it in the failure message.
 */
using System.Reflection;
using EC2InitAgentSettingsUI.Properties;
using Xunit;

namespace EC2InitAgentSettingsUI.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryStringHasText()
        {
            foreach (PropertyInfo property in typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (property.PropertyType == typeof(string))
                {
                    // A null target is enough here because only static properties are read.
                    Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name + " has no text");
                }
            }
        }
    }
}
