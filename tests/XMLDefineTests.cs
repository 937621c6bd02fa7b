using Xunit;

namespace Tests
{
    public class XMLDefineTests
    {
        [Fact]
        public void Placeholder()
        {
        }
    }
}
