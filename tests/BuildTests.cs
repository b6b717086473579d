/*
 * Checks that the assembly holding Resource.Resx.Main reports the name Resource.Resx.
 */
using Xunit;

namespace Tests
{
    public class BuildTests
    {
        [Fact]
        public void ResourceAssemblyLoads()
        {
            Assert.Equal("Resource.Resx", typeof(Resource.Resx.Main).Assembly.GetName().Name);
        }
    }
}
