using System.Management;
using TelroDor;
using Xunit;

namespace Scanning.Tests
{
    /// <summary>The install tool's pool restart, through the WMI stand-in.</summary>
    public class IisApplicationPoolManagerTests
    {
        [Fact]
        public void StopStartAndRecycleShowInThePoolsState()
        {
            Assert.True(IisApplicationPoolManager.StopIisApplicationPool("SharePoint - 80"));
            Assert.Equal(3, IisApplicationPoolManager.CheckIisApplicationPoolStatus("SharePoint - 80"));

            Assert.True(IisApplicationPoolManager.StartIisApplicationPool("SharePoint - 80"));
            Assert.True(IisApplicationPoolManager.RecycleIisApplicationPool("SharePoint - 80"));
            Assert.Equal(1, IisApplicationPoolManager.CheckIisApplicationPoolStatus("SharePoint - 80"));
        }

        [Fact]
        public void PoolNamesWithQuoteAndBackslashReachTheSamePool()
        {
            // If the backslash or quote cut the name short, these calls would reach "O'Brien"
            // instead.
            IisApplicationPoolManager.StartIisApplicationPool("O'Brien\\Pool");
            IisApplicationPoolManager.StopIisApplicationPool("O'Brien\\Pool");

            Assert.Equal(3, IisApplicationPoolManager.CheckIisApplicationPoolStatus("O'Brien\\Pool"));
            // "O'Brien" is never touched in this file, so it still reads 1 while the full name
            // reads 3.
            Assert.Equal(1, IisApplicationPoolManager.CheckIisApplicationPoolStatus("O'Brien"));
        }

        [Fact]
        public void AnEmptyPoolNameEndsInManagementException()
        {
            // An empty name and a null name fail in the same way.
            Assert.Throws<ManagementException>(() => IisApplicationPoolManager.StopIisApplicationPool(""));
            Assert.Throws<ManagementException>(() => IisApplicationPoolManager.CheckIisApplicationPoolStatus(null));
        }
    }
}
