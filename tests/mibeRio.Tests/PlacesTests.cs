/*
 * Exercises the user's saved-places screens through AppDriver: the list, the add page with its
 * map, GPS search, linking a found place or creating a new one, and the edit page. OpenPlaces and
 * OpenAdd are the navigation helpers each test starts from, and OpenAdd can send a GPS fix so the
 * map and the stored Latitude and Longitude settings hold a known position. Tests check the screen
 * text, files read from isolated storage with AppDriver.ReadFile, and the user record on
 * AppDriver.Server. AppDriver.Offline wraps single actions to show that network failures report a
 * message and leave the user on the page.
 */
using System;
using System.Linq;
using mibeRio.commonClass;
using Microsoft.Phone.Controls.Maps;
using PhoneStub;
using Xunit;

namespace mibeRio.Tests
{
    public class PlacesTests
    {
        /// <summary>Logged in, then 設定 → 常用地點 from the main page.</summary>
        static AppDriver OpenPlaces()
        {
            var app = AppDriver.OpenSettings();
            // Index 5 is the sixth row of the settings list; SettingsTests walks the same list and
            // finds UserLocs at that position.
            app.Pick("MainListBox", 5);
            Assert.Equal("UserLocs", app.Page.GetType().Name);
            return app;
        }

        /// <summary>The add page with GPS allowed; with a position, the map is centred there.</summary>
        static AppDriver OpenAdd(double lat = double.NaN, double lng = 0)
        {
            var app = OpenPlaces();
            // The queued "ok" answers the GPS question that 新增 raises before the add page opens;
            // the first test shows that "cancel" instead keeps UserLocs and leaves usingGPS at No.
            app.Answers.Enqueue("ok");
            app.Tap("新增");
            Assert.Equal("UserLocsAdd", app.Page.GetType().Name);
            // NaN, the default, means no fix is sent, so the add page starts without a position;
            // the search-without-fix and watcher tests rely on that. Otherwise the fix is sent and
            // Pump runs, so the page has handled it before the caller checks the map.
            if (!double.IsNaN(lat)) { Handset.Gps(lat, lng); Handset.Pump(); }
            return app;
        }

        [Fact]
        public void ListShowsTheUsersPlacesAndAddAsksAboutGpsFirst()
        {
            var app = OpenPlaces();
            // Both rows are there before any step of the test, so they come from the logged-in
            // user's starting data.
            Assert.Contains("士林夜市 | 不常用 | 台北市", app.ScreenText);
            Assert.Contains("台北101 | 常用", app.ScreenText);

            app.Answers.Enqueue("cancel");
            app.Tap("新增");
            Assert.Equal("UserLocs", app.Page.GetType().Name);
            // Declining the prompt keeps the list page and stores No; accepting it below stores
            // Yes and opens UserLocsAdd.
            Assert.Equal("No", Settings.usingGPS.Value);

            app.Answers.Enqueue("ok");
            app.Tap("新增");
            Assert.Equal("UserLocsAdd", app.Page.GetType().Name);
            Assert.Equal("Yes", Settings.usingGPS.Value);
        }

        [Fact]
        public void GpsCentresTheMapSearchFindsNearbyPlacesAndAddingLinksOne()
        {
            var app = OpenAdd(25.045, 121.515);
            var map = app.Find<Map>("map1");
            Assert.Equal(25.045, map.Center.Latitude);
            // Longitude is compared to six decimal places but latitude only to two.
            Assert.Equal(121.515, double.Parse(Settings.Longitude.Value), 6);
            Assert.Equal(25.045, double.Parse(Settings.Latitude.Value), 2);

            app.Tap("搜尋");
            // Search stores the places it found in SysLocs.txt and puts a pin for each on the map.
            // Skip(1) leaves out the first pin, which the empty-search test shows is present even
            // when nothing is found.
            var found = AppDriver.ReadFile("\\SysLocs.txt");
            Assert.Contains("西門町", found);
            Assert.Equal(new[] { "台北車站", "西門町" }, map.Children.OfType<Pushpin>().Skip(1).Select(p => (string)p.Content));

            // Index 2 of addsList is 西門町. With no results the list holds a single entry, so the
            // found places follow it at 1 and 2, in the pin order asserted above. The server keeps
            // this place as location 603.
            app.Pick("addsList", 2);
            app.Answers.Enqueue("ok");
            app.Tap("新增");
            Assert.True(app.Said("更新地點已經完成"));
            Assert.Contains(AppDriver.Server.FindUser(AppDriver.User).userLocs, l => l.location == "603");
            Assert.Contains("西門町", AppDriver.ReadFile("\\UserLoc.txt"));
            Assert.Equal("UserLocs", app.Page.GetType().Name);
            Assert.Contains("西門町 | 常用 | 台北市 | 603", app.ScreenText);
        }

        [Fact]
        public void AddingANewPlaceCreatesItAtTheMapCentre()
        {
            var app = OpenAdd(25.0478, 121.5319);
            // Index 1 of addtype switches from linking a found place to creating a new one, which
            // needs a name; the empty name is refused with a message before any confirmation.
            app.Pick("addtype", 1);
            app.Tap("新增");
            Assert.True(app.Said("地點名稱不可以為空白"));

            app.Type("locationName", "我的辦公室");
            app.Answers.Enqueue("ok");
            app.Tap("新增");
            // The new place exists once on the server with the typed name, its latitude is the
            // centre set by the fix, and the user's list links it by the uid the server gave it.
            var sys = AppDriver.Server.sysLocs.Single(s => s.name == "我的辦公室");
            Assert.Equal(25.0478, double.Parse(sys.lat), 2);
            Assert.Contains(AppDriver.Server.FindUser(AppDriver.User).userLocs, l => l.location == sys.uid);
            Assert.Contains("我的辦公室 | 常用 | 台北市 | " + sys.uid, app.ScreenText);
        }

        [Fact]
        public void SearchWithoutAFixOrWithNothingInTheBoxFindsNothing()
        {
            var app = OpenAdd();
            app.Tap("搜尋");
            Assert.True(app.Said("尚未取得您的定位座標"));

            // A fix at 10,10 lets search run but nothing lies near it: SysLocs.txt holds an empty
            // JSON array, and the picker and the map keep only the single entry and pin they have
            // with no results.
            Handset.Gps(10, 10);
            Handset.Pump();
            app.Tap("搜尋");
            Assert.Equal("[]", AppDriver.ReadFile("\\SysLocs.txt"));
            Assert.Single(app.Find<Microsoft.Phone.Controls.ListPicker>("addsList").View);
            Assert.Single(app.Find<Map>("map1").Children.OfType<Pushpin>());
        }

        [Fact]
        public void WithNoNetworkSearchAndBothAddsSayCheckTheNetworkAndStay()
        {
            var app = OpenAdd(25.045, 121.515);
            // The online search fills addsList so the offline link has a place to pick. Each of
            // the three offline actions (search, link, create) shows the network message once,
            // which gives the count of 3.
            app.Tap("搜尋");
            AppDriver.Offline(() => app.Tap("搜尋"));
            app.Pick("addsList", 2);
            AppDriver.Offline(() => app.Tap("新增"));
            app.Pick("addtype", 1);
            app.Type("locationName", "我的辦公室");
            AppDriver.Offline(() => app.Tap("新增"));
            Assert.Equal(3, app.Output.Count(o => o.Contains("請確認您的手機可以連上網路")));
            Assert.Equal("UserLocsAdd", app.Page.GetType().Name);
        }

        [Fact]
        public void APositionPressedOrAPageLeftBeforeTheFirstFixLeavesNoWatcherRunning()
        {
            var app = OpenAdd();
            // After 定位 only the first fix moves the map; the later fix at 10,10 leaves the centre
            // at 25.045. The add page is then opened and left before any fix, and a fix sent
            // afterwards leaves the stored Latitude unchanged.
            app.Tap("定位");
            Handset.Gps(25.045, 121.515);
            Handset.Pump();
            Handset.Gps(10, 10);
            Handset.Pump();
            Assert.Equal(25.045, app.Find<Map>("map1").Center.Latitude);

            app.Back();
            app.Answers.Enqueue("ok");
            app.Tap("新增");
            app.Back();
            Handset.Gps(10, 10);
            Handset.Pump();
            Assert.Equal(25.045, double.Parse(Settings.Latitude.Value), 2);
        }

        [Fact]
        public void AnAddTheServerRefusesShowsItsErrorAndStays()
        {
            var app = OpenAdd(25.045, 121.515);
            app.Tap("搜尋");
            // Place 603 is removed from the server under its Sync lock after the search, so the
            // phone still offers 西門町 but the server rejects the link and its error text is shown.
            lock (AppDriver.Server.Sync) AppDriver.Server.sysLocs.RemoveAll(s => s.uid == "603");
            app.Pick("addsList", 2);
            app.Tap("新增");
            Assert.True(app.Said("找不到地點 603"));
            Assert.Equal("UserLocsAdd", app.Page.GetType().Name);
            Assert.DoesNotContain(AppDriver.Server.FindUser(AppDriver.User).userLocs, l => l.location == "603");
        }

        [Fact]
        public void SelectingAPlaceOpensItsEditPageAndTheChangeReachesTheList()
        {
            var app = OpenPlaces();
            // Index 1 is 台北車站, server location 602. Tapping ifuse flips its use flag; the offline
            // save changes nothing, while the online save stores N on the server and the list
            // shows 不常用.
            app.Pick("MainListBox", 1);
            Assert.Equal("UserLocsUpdate", app.Page.GetType().Name);
            Assert.Equal("台北車站", app.Find<System.Windows.Controls.TextBox>("name").Text);

            app.Tap("ifuse");
            AppDriver.Offline(() => app.Tap("儲存"));
            Assert.True(app.Said("請確認您的手機可以連上網路"));
            Assert.Equal("UserLocsUpdate", app.Page.GetType().Name);
            app.Answers.Enqueue("ok");
            app.Tap("儲存");
            Assert.Equal("N", AppDriver.Server.FindUser(AppDriver.User).userLocs.Single(l => l.location == "602").ifuse);
            Assert.True(app.Said("更新地點已經完成"));
            Assert.Equal("UserLocs", app.Page.GetType().Name);
            Assert.Contains("台北車站 | 不常用", app.ScreenText);
        }
    }
}
