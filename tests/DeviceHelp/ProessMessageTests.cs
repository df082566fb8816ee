using System;
using Ralsario;
using Xunit;

namespace ValvoLio.Tests.DeviceHelp
{
    public class ProessMessageTests
    {
        [Fact]
        public void ASecondClientOfTheSameNameIsRefused()
        {
            string name = "ValvoLio.Tests." + Guid.NewGuid().ToString("N");
            Assert.True(ProessMessage.RunningInstance(name));
            Assert.False(ProessMessage.RunningInstance(name));
        }
    }
}
