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
            Assert.True(IiisApplicationPoolManager.StopIisApplicationPool("SharePoint - 80"));
            Assert.Equal(3, IiisApplicationPoolManager.CheckIisApplicationPoolStatus("SharePoint - 80"));

            Assert.True(IiisApplicationPoolManager.StartIisApplicationPool("SharePoint - 80"));
            Assert.True(IiisApplicationPoolManager.RecycleIisApplicationPool("SharePoint - 80"));
            Assert.Equal(1, IiisApplicationPoolManager.CheckIisApplicationPoolStatus("SharePoint - 80"));
        }

        [Fact]
        public void PoolNamesWithQuoteAndBackslashReachTheSamePool()
        {
            IiisApplicationPoolManager.StartIisApplicationPool("O'Brien\\Pool");
            IiisApplicationPoolManager.StopIisApplicationPool("O'Brien\\Pool");

            Assert.Equal(3, IiisApplicationPoolManager.CheckIisApplicationPoolStatus("O'Brien\\Pool"));
            Assert.Equal(1, IiisApplicationPoolManager.CheckIisApplicationPoolStatus("O'Brien"));
        }

        [Fact]
        public void AnEmptyPoolNameEndsInManagementException()
        {
            Assert.Throws<ManagementException>(() => IiisApplicationPoolManager.StopIisApplicationPool(""));
            Assert.Throws<ManagementException>(() => IiisApplicationPoolManager.CheckIisApplicationPoolStatus(null));
        }
    }
}
