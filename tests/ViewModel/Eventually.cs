using System;
using System.Threading.Tasks;
using Xunit;

namespace NORTENIX.Tests.ViewModel
{
    /// <summary>
    /// Waits for what a command started in the background, as a page would see it.
    /// </summary>
    public static class Eventually
    {
        public static async Task True(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }
    }
}
