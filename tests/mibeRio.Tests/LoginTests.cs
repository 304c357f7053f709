using mibeRio.commonClass;
using Xunit;

namespace mibeRio.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginDownloadsTheListsAndOpensAccounting()
        {
            var app = AppDriver.LoggedIn();
            Assert.Equal("Yes", Settings.isLogin.Value);
            Assert.Equal(AppDriver.Server.FindUser(AppDriver.User).profile.currency, Settings.defaultCurrency.Value);
            Assert.Contains("早餐", AppDriver.ReadFile("\\UserItemsSub.txt"));
        }
    }
}
