/*
 * Checks that RunningInstance accepts a fresh name once and refuses the same name the second time
 * within one process.
 */
using System;
using Ralsario;
using Xunit;

namespace ValvoLio.Tests.DeviceHelp
{
    public class ProcessMessageTests
    {
        [Fact]
        public void ASecondClientOfTheSameNameIsRefused()
        {
            string name = "ValvoLio.Tests." + Guid.NewGuid().ToString("N");
            Assert.True(ProcessMessage.RunningInstance(name));
            Assert.False(ProcessMessage.RunningInstance(name));
        }
    }
}
