/*
 * Launches the app right after AppDriver.CleanPhone, then checks the first page's tag, the isLogin
 * setting value and App.appLoaded.
 */
using mibeRio.commonClass;
using Xunit;

namespace mibeRio.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartOpensTheLoginPageOnly()
        {
            AppDriver.CleanPhone();
            var app = new AppDriver().Launch();
            Assert.Equal("MibeRio 登入", app.Page.Tag);
            Assert.Equal("No", Settings.isLogin.Value);
            Assert.False(App.appLoaded);
        }
    }
}
