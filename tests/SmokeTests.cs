using Vector.CANalyzer.ConfiguredObjects;
using Xunit;

namespace ConfiguredObjects.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void UnknownTagGivesNull()
        {
            Assert.Null(new StandaloneConfiguredValueObjectFactory().CreateObjectFromPersistentString("Nothing_BEGIN_OF_OBJECT|1|"));
        }
    }
}
