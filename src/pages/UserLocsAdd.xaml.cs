/*
 * Lets a logged-in user attach a location to their account, either by picking one of the locations
 * a server returns for the visible map area or by naming the current map center as a new location.
 * Construction sets up the map and starts a GPS watcher; the first fix centers the map, and from
 * then on each finished pan or zoom stores the map center in Settings and moves a black pin there.
 * Search posts the map's bounding box and fills the pick list and green map pins from the reply.
 * Add posts either the picked location's uid or a new name with center and zoom, and an ok reply
 * leads to a fetch and save of the user's locations, then navigation back. Every request is a
 * hand-built multipart form sent through the webClient field, carrying the stored login account
 * and password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using System.Device.Location;
using System.IO;
using System.Net.NetworkInformation;

using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;
using mibeRio.commonclass;
using System.Runtime.Serialization.Json;
using System.Text;

namespace mibeRio.pages
{
    public partial class UserLocsAdd : PhoneApplicationPage
    {
        /// <summary>
        /// Row of the pick list that appBtnAdd_Click takes when an existing location is chosen;
        /// updateUserLoc sends its LineFour, which setAddsList fills with the location uid.
        /// </summary>
        ItemViewModel choiceSysNode = new ItemViewModel();
        /// <summary>
        /// Null once a first fix has arrived, because watcher_PositionChanged stops and drops it;
        /// the navigation handlers test for null so a finished watcher is not restarted.
        /// </summary>
        private GeoCoordinateWatcher watcher ;
        private String _Latitude="";
        private String _Longitude="";
        private int gpsRetry;
        /// <summary>
        /// The user's own marker. refreshPin keeps it at map child index 1, between the tile layer
        /// at index 0 and any search pins from index 2 on.
        /// </summary>
        private Pushpin pin = new Pushpin();
        /// <summary>
        /// Stays null until the first ViewChangeEnd after a GPS fix; getSysLocs refuses to search
        /// while it is null.
        /// </summary>
        private LocationRect currentLocationRect;
        /// <summary>
        /// Set by refreshMap after the first fix, so ViewChangeEnd events from the map's initial
        /// layout do not overwrite the stored coordinate or place the pin.
        /// </summary>
        private bool isStart;
        /// <summary>
        /// Holds the two mode rows bound to addtype; their LineTwo values "0" and "1" are what
        /// addtype_SelectionChanged stores in Settings.lastLocOP.
        /// </summary>
        MainVM vmAddType = new MainVM();
        /// <summary>
        /// Bound to addsList. Index 0 is always a blank placeholder row, and real locations start
        /// at index 1, which is why appBtnAdd_Click needs SelectedIndex &gt; 0.
        /// </summary>
        MainVM vmAddsList = new MainVM();
        /// <summary>
        /// While true, addtype_SelectionChanged ignores selection changes, so list setup and
        /// rebuilding do not write Settings.lastLocOP.
        /// </summary>
        bool notBegan = true;

        /// <summary>
        /// Taken from ApplicationBar.Buttons by position in initListContent, so the button order in
        /// the page markup must be position, search, add.
        /// </summary>
        IApplicationBarIconButton appBtnSearch;
        IApplicationBarIconButton appBtnPosition;
        IApplicationBarIconButton appBtnAdd;
        /// <summary>
        /// Server-side locations: refilled from the search reply, saved with writeFile, and the
        /// source for both the pick list and the green pins.
        /// </summary>
        ClassSysLocs osl = new ClassSysLocs();
        /// <summary>
        /// The user's own locations, replaced and saved after a successful add.
        /// </summary>
        ClassUserLoc oul = new ClassUserLoc();

        /// <summary>
        /// Shared by all four requests; each request method replaces it with a new instance before
        /// attaching its one completion handler, so handlers from earlier requests are not carried
        /// over.
        /// </summary>
        WebClient webClient = new WebClient();
        
        // 建構函式
        public UserLocsAdd()
        {
            InitializeComponent();
            // Runs once per page instance and starts the GPS watcher as well, so location tracking
            // begins before the first navigation to the page.
            initMap();
        }
        // 當使用者離開此頁面時所執行的程式碼。
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The base handler runs before the watcher is touched, following the usual override
            // order.
            base.OnNavigatedFrom(e);
            // A watcher still waiting for its first fix stops while the page is away, and
            // OnNavigatedTo starts it again.
            if (watcher != null) watcher.Stop();
        }
        // 當使用者巡覽至此頁面時所執行的程式碼。
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Restarts only a watcher that has not yet delivered a fix, because a watcher with a
            // fix has been set to null.
            if (watcher != null) watcher.Start();
            // Must run before bindingList, because refreshOtherUI reads appBtnSearch, which
            // initListContent fetches from the application bar.
            initListContent();
            bindingList();
            // The mode selection itself is restored in refreshOtherUI, which bindingList calls.
            initPickListIndex();
        }

        private void initPickListIndex()
        {
        }
        private void bindingList()
        {
            // Binding happens while notBegan is still true, so any selection change the binding
            // raises is ignored by addtype_SelectionChanged.
            addtype.DataContext = vmAddType;
            addsList.DataContext = vmAddsList;
            // Only from here on do user changes to addtype get stored.
            notBegan = false;
            refreshOtherUI();
        }

        private void refreshOtherUI()
        {
            // Settings.lastLocOP holds the LineTwo of the last chosen mode row. "0" means pick an
            // existing location; any other value, including "1", means enter a new name.
            if (Settings.lastLocOP.Value == "0")
            {
                // Setting the index raises addtype_SelectionChanged again, but it stores the same
                // value it just read, so the two handlers do not loop.
                addtype.SelectedIndex = 0;
                addsList.Visibility = Visibility.Visible;
                locationName.Visibility =Visibility.Collapsed;
                labelChoice.Text = "選擇地點";
                // Search only serves the pick-existing mode, so it is disabled in new-name mode.
                appBtnSearch.IsEnabled = true;
            }
            else
            {
                addtype.SelectedIndex = 1;
                addsList.Visibility = Visibility.Collapsed;
                locationName.Visibility = Visibility.Visible;
                labelChoice.Text = "地點名稱";
                appBtnSearch.IsEnabled = false;
            }
        }
        private void initListContent()
        {
            // A direct cast by index; if the bar had fewer than three buttons this would throw.
            appBtnPosition = (IApplicationBarIconButton)(base.ApplicationBar.Buttons[0]);
            appBtnSearch = (IApplicationBarIconButton)(base.ApplicationBar.Buttons[1]);
            appBtnAdd = (IApplicationBarIconButton)(base.ApplicationBar.Buttons[2]);

            osl.ReadDefinition();

            ItemViewModel itemvm;
            // OnNavigatedTo runs on every visit, so the view models are seeded only when empty to
            // avoid adding the same rows again on return.
            if (vmAddType.Items.Count == 0)
            {
                itemvm = new ItemViewModel();
                itemvm.LineOne = "附近已經存在地點";
                // This LineTwo is the value stored in Settings.lastLocOP and compared with "0" in
                // refreshOtherUI.
                itemvm.LineTwo = "0";
                itemvm.LineThree = "";
                vmAddType.Items.Add(itemvm);

                itemvm = new ItemViewModel();
                itemvm.LineOne = "新增地點";
                itemvm.LineTwo = "1";
                itemvm.LineThree = "";
                vmAddType.Items.Add(itemvm);
            }
            if (vmAddsList.Items.Count == 0)
            {
                itemvm = new ItemViewModel();
                // The blank placeholder row that stays at index 0 of addsList; resetAddsList
                // removes everything but this row.
                itemvm.LineOne = " ";
                itemvm.LineTwo = "";
                itemvm.LineThree = "";
                itemvm.LineFour = "";
                vmAddsList.Items.Add(itemvm);
            }

            // Count 1 means only the placeholder is present, so the list is filled from osl; a
            // list already filled on an earlier visit is left as is.
            if (vmAddsList.Items.Count <= 1 )
            {
                setAddsList();
            }
        }
        private void setAddsList()
        {
            // Rows are appended after whatever the list already holds, so callers clear everything
            // past the placeholder first or call this only when the list holds just the
            // placeholder.
            osl.ReadDefinition();
            ItemViewModel itemvm;
            foreach (ClassSysLocsNode item in osl.Items)
            {
                itemvm = new ItemViewModel();
                itemvm.LineOne = item.name;
                itemvm.LineTwo = item.lat;
                itemvm.LineThree = item.lng;
                // The uid carried in LineFour is what updateUserLoc sends as the location to
                // attach.
                itemvm.LineFour = item.uid;
                vmAddsList.Items.Add(itemvm);
            }
        }

        private void initMap()
        {
            // TileLayer to add Google Road map style.
            MapTileLayer GoogleRoad = new MapTileLayer();

            // Set the TileSource of the TileLayer.
            GoogleTileSource googleRoadSource = new GoogleTileSource();

            GoogleRoad.TileSources.Add(googleRoadSource);
            // The tile layer becomes child 0, the index that refreshPin and refreshSearchPing rely
            // on when they count map children.
            map1.Children.Add(GoogleRoad);
            map1.ZoomLevel = 15 ;
            map1.ZoomBarVisibility = Visibility.Visible ;
            // With no location yet the pin stays out of view until refreshPin places it.
            pin.Location = null;
            // 初始化 Watcher 並注入兩個事件
            StartWatchGPS();
        }

        private void refreshMap()
        {
            // Reads back the strings watcher_PositionChanged just stored; Parse uses the current
            // culture, as does the ToString that wrote them.
            double latitude = Double.Parse(Settings.Latitude.Value);
            double longitude = Double.Parse(Settings.Longitude.Value);
            // Set before the center changes so the ViewChangeEnd caused by this move already
            // stores the rectangle and places the pin.
            isStart = true;
            this.map1.Center = new GeoCoordinate(latitude, longitude);
        }

        private void refreshSearchPing()
        {
            // Removes from the end down to index 2, keeping the tile layer and the user pin. With
            // 5 children, i runs 5, 4, 3 and removes indexes 4, 3, 2, leaving 2.
            for (int i = map1.Children.Count; i > 2; i--)
            {
                map1.Children.RemoveAt(i - 1);
            }
            if (osl.Items.Count > 0)
            {
                double pinsLatitude;
                double pinsLongitude;
                Pushpin searchPPs;
                foreach (ClassSysLocsNode item in osl.Items)
                {
                    // A row whose lat or lng does not parse is skipped without a pin, and the
                    // remaining rows are still drawn.
                    try
                    {
                        pinsLatitude = Double.Parse(item.lat);
                        pinsLongitude = Double.Parse(item.lng);

                        searchPPs = new Pushpin();
                        searchPPs.Location = new GeoCoordinate(pinsLatitude, pinsLongitude);
                        searchPPs.Background = new SolidColorBrush(Colors.Green);
                        searchPPs.Content = item.name;

                        // Search pins are appended after index 1, so they never take the user
                        // pin's slot.
                        map1.Children.Add(searchPPs);
                    }
                    catch { }
                }
            }

        }
        private void refreshPin()
        {
            // The center that map1_ViewChangeEnd just stored, so the pin always marks the map
            // center.
            double latitude = Double.Parse(Settings.Latitude.Value);
            double longitude = Double.Parse(Settings.Longitude.Value);
            pin.Location = new GeoCoordinate(latitude, longitude);
            pin.Background = new SolidColorBrush(Colors.Black);
            pin.Content = "";
            // Count 1 means only the tile layer is present, so on the first call the pin is added
            // at index 1; later calls swap index 1 for the same pin object with new properties.
            if (this.map1.Children.Count == 1)
            {
                this.map1.Children.Add(pin);
            }
            else
            {
                this.map1.Children.RemoveAt(1);
                this.map1.Children.Insert(1,pin);
            }
        }

        /// <summary>
        /// A fresh watcher is created on every call, after the one before is stopped, and
        /// gpsRetry is reset for each one.
        /// </summary>
        private void StartWatchGPS()
        {
            // Stopping the previous watcher first keeps two watchers from both delivering fixes.
            if (watcher != null) watcher.Stop();
            watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
            // Both handlers are attached before Start so no early event is missed.
            watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(watcher_PositionChanged);
            watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);
            gpsRetry = 0;
            watcher.Start();
        }

        void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
        }

        void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Stopping and nulling the watcher below means only the first reported position is
            // used; another fix needs StartWatchGPS again via the position button.
            gpsRetry++;
            _Latitude = e.Position.Location.Latitude.ToString();
            _Longitude = e.Position.Location.Longitude.ToString();
            string retnMsg = string.Format("({0},{1})" ,_Latitude, _Longitude);

            // Stored in Settings so refreshMap and refreshPin read the position from one place.
            Settings.Latitude.Value = _Latitude;
            Settings.Longitude.Value = _Longitude;
            watcher.Stop();
            watcher = null;
            
            // Centering the map raises ViewChangeEnd, which then records the bounding rectangle
            // and places the pin.
            refreshMap();
        }
        //----------------------------------------------
        private void map1_ViewChangeEnd(object sender, MapEventArgs e)
        {

            // Before the first fix isStart is false, and these events only mark the end of map
            // setup.
            if (isStart)
            {
                // This rectangle is the search area that getSysLocs sends as its corner
                // coordinates.
                currentLocationRect = map1.BoundingRectangle;
                // After the first fix the stored coordinate follows the map center, so panning by
                // hand moves both the pin and the position later used as the map's start point.
                Settings.Longitude.Value = map1.BoundingRectangle.Center.Longitude.ToString();
                Settings.Latitude.Value = map1.BoundingRectangle.Center.Latitude.ToString();
                refreshPin();
            }

        }
        //--> search
        private void appBtnSearch_Click(object sender, EventArgs e)
        {
            // Only the server's reply changes the list and pins; the button just starts the
            // request.
            getSysLocs();
        }

        private void appBtnAdd_Click(object sender, EventArgs e)
        {
            // Index 0 is the pick-existing mode, matching the "0" row seeded in initListContent.
            if (addtype.SelectedIndex == 0)
            {
                // Index 0 is the blank placeholder, so only a real location row, at index 1 or
                // above, can be attached.
                if (addsList.SelectedIndex > 0)
                {
                    choiceSysNode = (ItemViewModel)addsList.Items[addsList.SelectedIndex];
                    updateUserLoc();
                }
                else
                {
                    MessageBox.Show("沒有選取任何地點",
                            "錯誤訊息",
                            MessageBoxButton.OK);
                }
            }
            else
            {
                // Trim means a name of only spaces counts as empty.
                if (locationName.Text.Trim() == "")
                {
                    MessageBox.Show("地點名稱不可以為空白",
                            "錯誤訊息",
                            MessageBoxButton.OK);
                }
                else
                {
                    // The new location is built from the map center at this moment, not the GPS
                    // fix.
                    updateSysLoc();
                }
            }
        }

        private void addtype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // notBegan is true during binding and list rebuilding, so only changes made after
            // setup are stored.
            if (!notBegan)
            {
                ItemViewModel itemvmADT;

                // A change that removes the selection without adding a row carries nothing to
                // store.
                if (e.AddedItems.Count != 1)
                {
                    return;
                }
                itemvmADT = e.AddedItems[0] as ItemViewModel;

                // Stores "0" or "1", and refreshOtherUI then switches the page to match.
                Settings.lastLocOP.Value = itemvmADT.LineTwo;
                refreshOtherUI();
            }
        }

        private void addsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cleanAddsList()
        {
        }

        private void getSysLocs()
        {
            // currentLocationRect is first set by a ViewChangeEnd after a GPS fix, so searching
            // before that shows a message and sends nothing.
            if (currentLocationRect == null)
            {
                MessageBox.Show("尚未取得您的定位座標",
                       "錯誤訊息",
                       MessageBoxButton.OK);
                return;
            }
            // The indeterminate bar shows a request in progress; the completion handler turns it
            // off.
            perfProBar.IsIndeterminate = true;
            webClient = null;
            GC.Collect();
            // A new client per request means the completion handler attached below is the only one
            // on it.
            webClient = new WebClient(); 

            string postBody = "";
            Random generator = new Random();
            string boundary = "WP7_" + generator.Next(99999999).ToString() + ".vulcan";
            // This fixed value is the boundary actually used, both to separate parts here and in
            // the Content-Type header below.
            boundary = "---------------------------7d935033608e2";
            StringBuilder sb = new StringBuilder();
            // Each form field is a part made of a boundary line, a Content-Disposition header, a
            // blank line and the value.
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            ClassgetSysLocs postObj = new ClassgetSysLocs();
            // North-east and south-west corners of the visible map, taken from the rectangle saved
            // at the last ViewChangeEnd.
            postObj.NE_Lat = currentLocationRect.North.ToString();
            postObj.NE_Lng = currentLocationRect.East.ToString();
            postObj.SW_Lat = currentLocationRect.South.ToString();
            postObj.SW_Lng = currentLocationRect.West.ToString();
            
            DataContractJsonSerializer JsonDoc;
            System.IO.MemoryStream stream1 = new System.IO.MemoryStream();
            JsonDoc = new DataContractJsonSerializer(typeof(ClassgetSysLocs));
            // The corner object is written as JSON text and sent as the value of one form field.
            JsonDoc.WriteObject(stream1, postObj);

            Byte[] resultBytes = stream1.ToArray();
            stream1.Close();
            string postBoxLatLng = Encoding.UTF8.GetString(resultBytes, 0, resultBytes.Length);

            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "boxLatLng", postBoxLatLng);
            sb.AppendFormat("--{0}\r\n", boundary);
            // Upper limit on the number of records the server should return for the box.
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "maxRecs", "1000");
            sb.AppendFormat("--{0}\r\n", boundary);
            
            postBody = sb.ToString();

            // The length is counted in UTF-8 bytes rather than characters, since account names or
            // values may hold multi-byte characters.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(postBody).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder getSysLocs = new UriBuilder(ClassMainData.sysAPIUrlgetSysLocs);
            webClient.UploadStringCompleted += new
            UploadStringCompletedEventHandler(getSysLocs_UploadStringComplete);
            // Asynchronous; the result arrives in getSysLocs_UploadStringComplete.
            webClient.UploadStringAsync(getSysLocs.Uri, "POST", postBody);
        }

        void getSysLocs_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            try
            {
                // Rethrowing sends request failures into the WebException handler below; other
                // exception types are not caught here.
                if (e.Error != null) throw e.Error;
                if (e.Result != null)
                {
                    using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(
                        e.Result)))
                    {
                        DataContractJsonSerializer serializer = new DataContractJsonSerializer(
                            typeof(List<ClassSysLocsNode>));

                        osl.Items.Clear();
                        // The reply is a JSON array of location nodes that replaces osl's list.
                        osl.Items = (List<ClassSysLocsNode>)serializer.ReadObject(memStream);

                        // Saving before resetAddsList keeps the stored copy in line with what the
                        // list will show.
                        osl.writeFile();
                        resetAddsList();
                        if (osl.Items.Count > 0)
                        {
                            // Drawn only when the reply has rows; an empty reply leaves the map
                            // children unchanged.
                            refreshSearchPing();
                        }
                        perfProBar.IsIndeterminate = false;
                    }
                }
            }
            catch (WebException weberr)
            {
                // A cancelled request gets its own message. Any other WebException is read as an
                // HTTP response; one without a response (no network) reads as an empty body.
                if (weberr.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                }
                else
                {
                    // Response may be null, for example when no connection was made; the code
                    // below handles that by reading an empty stream.
                    using (HttpWebResponse errResponse = (HttpWebResponse)weberr.Response)
                    {
                        int responseStatus = errResponse == null ? 0 : (int)errResponse.StatusCode;
                        using (Stream streamResponse = errResponse == null ? Stream.Null : errResponse.GetResponseStream())
                        {
                            string errorResult = new StreamReader(streamResponse).ReadToEnd();
                            string matchStr = "{\"error_text\":";
                            string retnMsg = "";
                            // Only a body that begins exactly with the error_text key is parsed as
                            // a server error; any other body, including an empty one, gets the
                            // generic connection message.
                            if (errorResult.IndexOf(matchStr) == 0)
                            {
                                MemoryStream memStreamError = new MemoryStream(Encoding.UTF8.GetBytes(errorResult));
                                DataContractJsonSerializer serializerError = new DataContractJsonSerializer(
                                    typeof(ClassLoginError));
                                // The server error body is read with the login error contract,
                                // which exposes error_text.
                                ClassLoginError loginResponse = (ClassLoginError)serializerError.ReadObject(memStreamError);
                                memStreamError.Close();
                                errorResult = errorResult.Replace(matchStr, "");
                                errorResult = errorResult.Replace(@"}", "");
                  

                                retnMsg = string.Format("錯誤訊息:{0}",
                                    loginResponse.error_text);
                            }
                            else
                            {
                                retnMsg = string.Format("錯誤訊息:{0}",
                                    "請確認您的手機可以連上網路");
                            }
                            MessageBox.Show(retnMsg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the pick list from osl after a search while keeping the placeholder row.
        /// </summary>
        private void resetAddsList()
        {
            osl.ReadDefinition();
            int selectedIdx = addsList.SelectedIndex;
            // Keeps addtype_SelectionChanged from storing a mode while the lists change.
            notBegan = true;
            // Removes from the last index down to 1, leaving the placeholder. With 4 rows, indexes
            // 3, 2 and 1 go and 1 row stays.
            for (int i = vmAddsList.Items.Count-1 ; i > 0 ; i--)
            {
                vmAddsList.Items.RemoveAt(i);
            }
            setAddsList();
            // Selecting the placeholder means the user must pick a new row before adding.
            addsList.SelectedIndex = 0;
            notBegan = false;
        }

        private void appBtnPosition_Click(object sender, EventArgs e)
        {
            // Starts a new watcher whose first fix recenters the map and moves the pin.
            StartWatchGPS(); 
        }

        /// <summary>
        /// Sends a new location built from the typed name and the current map view.
        /// </summary>
        private void updateSysLoc()
        {
            perfProBar.IsIndeterminate = true;
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            string postBody = "";
            Random generator = new Random();
            string boundary = "WP7_" + generator.Next(99999999).ToString() + ".vulcan";
            boundary = "---------------------------7d935033608e2";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            ClassupdateSysLoc postObj = new ClassupdateSysLoc();
            // The text is sent as typed; appBtnAdd_Click only checks that the trimmed name is not
            // empty.
            postObj.name = locationName.Text;
            // Center and zoom come from the map as it is now, which may differ from the GPS
            // position after the user has panned.
            postObj.lat = map1.BoundingRectangle.Center.Latitude.ToString();
            postObj.lng = map1.BoundingRectangle.Center.Longitude.ToString();
            postObj.zoom = map1.ZoomLevel.ToString();
            
            DataContractJsonSerializer JsonDoc;
            System.IO.MemoryStream stream1 = new System.IO.MemoryStream();
            JsonDoc = new DataContractJsonSerializer(typeof(ClassupdateSysLoc));
            JsonDoc.WriteObject(stream1, postObj);

            Byte[] resultBytes = stream1.ToArray();
            stream1.Close();
            string postBoxLatLng = Encoding.UTF8.GetString(resultBytes, 0, resultBytes.Length);

            sb.AppendFormat("--{0}\r\n", boundary);
            // The location JSON goes in a field named records.
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "records", postBoxLatLng);
            sb.AppendFormat("--{0}\r\n", boundary);
            
            postBody = sb.ToString();

            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(postBody).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder updateSysLoc = new UriBuilder(ClassMainData.sysAPIUrlupdateSysLoc);
            webClient.UploadStringCompleted += new
            UploadStringCompletedEventHandler(updateSysLoc_UploadStringComplete);
            // The result arrives in updateSysLoc_UploadStringComplete.
            webClient.UploadStringAsync(updateSysLoc.Uri, "POST", postBody);
        }
        void updateSysLoc_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            try
            {
                if (e.Error != null) throw e.Error;
                if (e.Result != null)
                {
                    ClassupdateSysLoc resUpdateSysLoc = new ClassupdateSysLoc();
                    using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(
                        e.Result)))
                    {
                        DataContractJsonSerializer serializer = new DataContractJsonSerializer(
                            typeof(ClassupdateSysLoc));
                        // The reply is read with the same contract as the request, using its
                        // success_text and error_text fields.
                        resUpdateSysLoc = (ClassupdateSysLoc)serializer.ReadObject(memStream);
                        perfProBar.IsIndeterminate = false;
                        // Only the exact text "ok" counts as success; anything else shows
                        // error_text in a message box.
                        if (resUpdateSysLoc.success_text == "ok")
                        {
                            // After a successful add the user's location list is fetched again,
                            // and that handler saves it and leaves the page.
                            getUserLoc();
                        }
                        else
                        {
                            MessageBox.Show(resUpdateSysLoc.error_text,
                                "錯誤訊息",
                                MessageBoxButton.OK);
                        }
                    }
                }
            }
            catch (WebException weberr)
            {
                if (weberr.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                }
                else
                {
                    using (HttpWebResponse errResponse = (HttpWebResponse)weberr.Response)
                    {
                        int responseStatus = errResponse == null ? 0 : (int)errResponse.StatusCode;
                        using (Stream streamResponse = errResponse == null ? Stream.Null : errResponse.GetResponseStream())
                        {
                            string errorResult = new StreamReader(streamResponse).ReadToEnd();
                            string matchStr = "{\"error_text\":";
                            string retnMsg = "";
                            // Same handling as in the search reply: a body starting with the
                            // error_text key is shown as the server error, otherwise a connection
                            // message is shown.
                            if (errorResult.IndexOf(matchStr) == 0)
                            {
                                MemoryStream memStreamError = new MemoryStream(Encoding.UTF8.GetBytes(errorResult));
                                DataContractJsonSerializer serializerError = new DataContractJsonSerializer(
                                    typeof(ClassLoginError));
                                ClassLoginError loginResponse = (ClassLoginError)serializerError.ReadObject(memStreamError);
                                memStreamError.Close();
                                errorResult = errorResult.Replace(matchStr, "");
                                errorResult = errorResult.Replace(@"}", "");

                  

                                retnMsg = string.Format("錯誤訊息:{0}",
                                    loginResponse.error_text);
                            }
                            else
                            {
                                retnMsg = string.Format("錯誤訊息:{0}",
                                    "請確認您的手機可以連上網路");
                            }
                            MessageBox.Show(retnMsg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the existing location picked in addsList to the user's account.
        /// </summary>
        private void updateUserLoc()
        {
            perfProBar.IsIndeterminate = true;
            webClient = null;
            GC.Collect();
            webClient = new WebClient();

            string postBody = "";
            Random generator = new Random();
            string boundary = "WP7_" + generator.Next(99999999).ToString() + ".vulcan";
            boundary = "---------------------------7d935033608e2";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            ClassupdateUserLoc postObj = new ClassupdateUserLoc();
            // LineFour holds the uid that setAddsList copied from the location node.
            postObj.location = choiceSysNode.LineFour;
            // Marks the attached location as in use.
            postObj.ifuse = "Y";
            
            DataContractJsonSerializer JsonDoc;
            System.IO.MemoryStream stream1 = new System.IO.MemoryStream();
            JsonDoc = new DataContractJsonSerializer(typeof(ClassupdateUserLoc));
            JsonDoc.WriteObject(stream1, postObj);

            Byte[] resultBytes = stream1.ToArray();
            stream1.Close();
            string postBoxLatLng = Encoding.UTF8.GetString(resultBytes, 0, resultBytes.Length);

            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "records", postBoxLatLng);
            sb.AppendFormat("--{0}\r\n", boundary);

            postBody = sb.ToString();

            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(postBody).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder updateUserLoc = new UriBuilder(ClassMainData.sysAPIUrlupdateUserLoc);
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(updateUserLoc_UploadStringComplete);
            // The result arrives in updateUserLoc_UploadStringComplete.
            webClient.UploadStringAsync(updateUserLoc.Uri, "POST", postBody);
        }
        void updateUserLoc_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            try
            {
                if (e.Error != null) throw e.Error;
                if (e.Result != null)
                {
                    ClassupdateUserLoc resUpdateUserLoc = new ClassupdateUserLoc();
                    using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(
                        e.Result)))
                    {
                        DataContractJsonSerializer serializer = new DataContractJsonSerializer(
                            typeof(ClassupdateUserLoc));
                        resUpdateUserLoc = (ClassupdateUserLoc)serializer.ReadObject(memStream);
                        perfProBar.IsIndeterminate = false;
                        // As with a new location, only "ok" moves on to fetching the user's
                        // locations.
                        if (resUpdateUserLoc.success_text == "ok")
                        {
                            getUserLoc();
                        }
                        else
                        {
                            MessageBox.Show(resUpdateUserLoc.error_text,
                                "錯誤訊息",
                                MessageBoxButton.OK);
                        }
                    }
                }
            }
            catch (WebException weberr)
            {
                if (weberr.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                }
                else
                {
                    using (HttpWebResponse errResponse = (HttpWebResponse)weberr.Response)
                    {
                        int responseStatus = errResponse == null ? 0 : (int)errResponse.StatusCode;
                        using (Stream streamResponse = errResponse == null ? Stream.Null : errResponse.GetResponseStream())
                        {
                            string errorResult = new StreamReader(streamResponse).ReadToEnd();
                            string matchStr = "{\"error_text\":";
                            string retnMsg = "";
                            // Same error body check as in the other handlers; any body without the
                            // error_text key at its start gets the generic message.
                            if (errorResult.IndexOf(matchStr) == 0)
                            {
                                MemoryStream memStreamError = new MemoryStream(Encoding.UTF8.GetBytes(errorResult));
                                DataContractJsonSerializer serializerError = new DataContractJsonSerializer(
                                    typeof(ClassLoginError));
                                ClassLoginError loginResponse = (ClassLoginError)serializerError.ReadObject(memStreamError);
                                memStreamError.Close();
                                errorResult = errorResult.Replace(matchStr, "");
                                errorResult = errorResult.Replace(@"}", "");

                  

                                retnMsg = string.Format("錯誤訊息:{0}",
                                    loginResponse.error_text);
                            }
                            else
                            {
                                retnMsg = string.Format("錯誤訊息:{0}",
                                    "請確認您的手機可以連上網路");
                            }
                            MessageBox.Show(retnMsg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the user's locations after a successful add. Only the login fields are sent,
        /// with no JSON part.
        /// </summary>
        private void getUserLoc()
        {
            perfProBar.IsIndeterminate = true;
            webClient = null;
            GC.Collect();
            webClient = new WebClient(); 
            string postBody = "";
            Random generator = new Random();
            string boundary = "WP7_" + generator.Next(99999999).ToString() + ".vulcan";
            boundary = "---------------------------7d935033608e2";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sb.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            sb.AppendFormat("--{0}\r\n", boundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");
            // The closing boundary follows the API key field directly.
            sb.AppendFormat("--{0}\r\n", boundary);
            
            postBody = sb.ToString();

            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(postBody).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;

            UriBuilder getUserLoc = new UriBuilder(ClassMainData.sysAPIUrlgetUserLocs);
            webClient.UploadStringCompleted += new
            UploadStringCompletedEventHandler(getUserLocs_UploadStringComplete);
            // The result arrives in getUserLocs_UploadStringComplete.
            webClient.UploadStringAsync(getUserLoc.Uri, "POST", postBody);
        }

        void getUserLocs_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            perfProBar.IsIndeterminate = false;
            try
            {
                // e.Error is not checked first; reading e.Result after a failed request throws, so
                // that case, like a body that is not a JSON array, ends in the catch below.
                if (e.Result != null)
                {
                    using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(
                        e.Result)))
                    {
                        DataContractJsonSerializer serializer = new DataContractJsonSerializer(
                            typeof(List<ClassUserLocNode>));

                        // Replaces the user's location list with the reply before saving it.
                        oul.Items = (List<ClassUserLocNode>)serializer.ReadObject(memStream);

                        oul.writeFile();
                        MessageBox.Show(string.Format("更新地點已經完成"), 
                            "通知訊息", 
                            MessageBoxButton.OK);
                        // Leaving the page only after the save and the confirmation message means
                        // the previous page sees the updated list.
                        this.NavigationService.GoBack();
                    }
                }
            }
            catch (Exception expObj)
            {
                // Every exception, including network failures and JSON parse errors, ends here,
                // and the page stays open.
                string msgInfo = string.Format("更新 地點 發生錯誤，錯誤訊息:{0}", ((object)expObj.Message).ToString());
                MessageBox.Show(msgInfo,
                    "錯誤訊息",
                    MessageBoxButton.OK);
            }
        }

    }
}
