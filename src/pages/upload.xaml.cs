/*
 * Uploads the locally stored pending account-book records to a server one at a time, and removes
 * each record from the local store once the server accepts it. A run starts from the button and
 * walks oub through prepareNextUpdate, which copies the current record into tmpub and then either
 * posts its photo first (uploadImg, GetReqCallback, GetRespCallback) or goes straight to posting
 * the record (updateUserBook, updateUserBook_UploadStringComplete). The photo path ends on an
 * async callback, so it reports back only by setting doUpdateImageAfterAction, which a one-second
 * DispatcherTimer polls to decide whether to post the record, skip it, or stop. Each record
 * outcome calls prepareNextUpdate again, so records go strictly one after another until the list
 * runs out and a summary is shown. Errors stop the chain and reset the screen but keep the log.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;
using mibeRio.commonclass;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO.IsolatedStorage;
using System.Windows.Threading;

namespace mibeRio.pages
{
    public partial class upload : PhoneApplicationPage
    {
        /// <summary>
        /// The pending records. They are loaded by ReadDefinition, shrunk as uploads succeed, and
        /// saved back with writeFile.
        /// </summary>
        ClassUserBook oub = new ClassUserBook();
        /// <summary>
        /// Holds exactly one deep copy of the record being sent, so that changes made for the
        /// request (pimguid, wid, uid, pphoto) never reach oub.
        /// </summary>
        ClassUserBook tmpub = new ClassUserBook();
        /// <summary>
        /// Replaced with a fresh instance on every record upload, so UploadStringCompleted handlers
        /// never pile up on one client.
        /// </summary>
        WebClient webClient = new WebClient();
        HttpWebRequest request;
        /// <summary>
        /// The full multipart body for the photo upload. uploadImg builds it and GetReqCallback
        /// copies it into the request stream.
        /// </summary>
        MemoryStream uploadMemStream = new MemoryStream();
        /// <summary>
        /// Created per photo upload. It polls doUpdateImageAfterAction until a callback sets a
        /// result, and it is stopped by the case that handles that result.
        /// </summary>
        DispatcherTimer dt;
        /// <summary>
        /// Hand-off flag between the photo callbacks and the timer: "" means waiting, and
        /// "updateUserBook", "updateUserBookfailure" or "occurError" are the results the timer acts
        /// on.
        /// </summary>
        String doUpdateImageAfterAction = "stop";

        /// <summary>
        /// Bound to the log list box. New entries are inserted at the top.
        /// </summary>
        MainVM updateLogs = new MainVM();

        /// <summary>
        /// currentRecords is the index in oub of the record being sent. It only advances on
        /// failure, because a success removes the record instead.
        /// </summary>
        private int totalRecords, currentRecords, successRecords, failRecords;
        private int successImages, failImages;

        public upload()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            initUI();
        }

        private void initUI()
        {
            // Reloads the stored records each time the page is shown, so totalRecords in notBegin
            // reflects what is still pending.
            oub.ReadDefinition();
            listBoxUpdateLogs.DataContext = updateLogs;
            notBegin(true);
        }

        private void insertUpdateLog(String log, bool isSuccess)
        {
            ItemViewModel newItem = new ItemViewModel();
            newItem.LineOne = log;
            if (isSuccess)
                newItem.LineTwo = "成功";
            else
                newItem.LineTwo = "失敗";
            newItem.LineThree = "";

            // Inserting at index 0 keeps the newest result at the top of the list.
            updateLogs.Items.Insert(0, newItem);
        }

        private void notBegin(bool isCleanLog)
        {
            // Recounted from oub on every reset, so after a run the label and the button's guard
            // reflect only the records that are still left.
            totalRecords = oub.Items.Count;
            performanceProgressBar1.IsIndeterminate = false;
            textBlock1.Visibility = System.Windows.Visibility.Collapsed;
            uploading.Visibility = System.Windows.Visibility.Collapsed;
            uploadStatus.Visibility = System.Windows.Visibility.Collapsed;
            textBlock3.Text = String.Format("未上傳帳目資料共{0}筆", totalRecords);
            button1.Content = "上傳帳目";
            button1.IsEnabled = true;
            uploadStatus.Text = "";
            // Error paths pass false so the log of records already handled stays visible. A
            // finished run and a fresh page pass true.
            if (isCleanLog)
                updateLogs.Items.Clear();
        }
        private void beginUpload()
        {
            performanceProgressBar1.IsIndeterminate = true;
            textBlock1.Visibility = System.Windows.Visibility.Visible;
            uploading.Visibility = System.Windows.Visibility.Visible;
            uploadStatus.Visibility = System.Windows.Visibility.Visible;
            textBlock3.Text = String.Format("未上傳帳目資料共{0}筆", totalRecords);
            button1.IsEnabled = false;
            uploadStatus.Text = "";
            updateLogs.Items.Clear();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to send, so the button does nothing and no run state is touched.
            if (totalRecords == 0)
                return;
            beginUpload();
            doingUpdate();
        }

        private void doingUpdate()
        {
            // All counters start from zero for each run. currentRecords restarts at the first
            // record, which includes records that failed in an earlier run.
            currentRecords = 0;
            successRecords = 0;
            failRecords = 0;
            successImages = 0;
            failImages = 0;
            // Clears the "stop" value so the end-of-run check shows the numeric summary.
            doUpdateImageAfterAction = "";
            // "Begin" skips the outcome bookkeeping and only starts on the first record.
            prepareNextUpdate("Begin");
        }

        private void prepareNextUpdate(String actionCode)
        {
            // Each case matches the caller's string exactly ("Success", "failure"), so any other
            // spelling falls through to default and only moves on to the next send.
            switch (actionCode)
            {
                case "Begin": break;
                case "Success":
                    successRecords++;
                    // The sent record is removed and the list saved at once, so the next record
                    // moves into the same index and currentRecords stays put. For example, with
                    // [A,B,C] where A succeeds, B fails and C succeeds: remove at 0 gives [B,C],
                    // failure moves the index to 1, removing at 1 gives [B], and the run ends with
                    // 2 successes and 1 failure.
                    oub.Items.RemoveAt(currentRecords);
                    oub.writeFile();
                    break;
                case "failure":
                    failRecords++;
                    // A failed record stays in oub, so the index steps past it.
                    currentRecords++;
                    break;
                default: break;
            }

            if (currentRecords < oub.Items.Count)
            {
                tmpub.Items.Clear();
                // A copy is sent, so a record that fails stays in userbook.txt as it was.
                var js0 = new DataContractJsonSerializer(typeof(ClassUserBookNode));
                // Writing the record to JSON and reading it back gives an independent copy rather
                // than a second reference to the same node.
                MemoryStream ms0 = new MemoryStream();
                js0.WriteObject(ms0, oub.Items[currentRecords]);
                ms0.Position = 0;
                tmpub.Items.Add((ClassUserBookNode)js0.ReadObject(ms0));

                // A record with a non-blank photo name goes through the photo upload first, and
                // the record post waits for the timer to see the outcome.
                if (tmpub.Items[0].pphoto.Trim() != "")
                {
                    uploadImg();
                    doUpdateImageAfterAction = "";
                    // A new timer is made per photo, and its tick handler captures dt. Each case
                    // below stops it before moving on, so a later tick cannot act on a reset flag.
                    dt = new DispatcherTimer();
                    dt.Interval = TimeSpan.FromMilliseconds(1000);
                    dt.Tick += new EventHandler((object a, EventArgs b) =>
                    {
                        switch (doUpdateImageAfterAction)
                        {
                            // The photo was stored and pimguid is set on the copy, so the record
                            // itself is posted next.
                            case "updateUserBook":
                                dt.Stop();
                                successImages++;
                                updateUserBook();
                                doUpdateImageAfterAction = "";
                                break;
                            // Photo rejected: the record is not posted, and it is counted as a
                            // failure so it stays in oub.
                            case "updateUserBookfailure":
                                dt.Stop();
                                failImages++;
                                doUpdateImageAfterAction = "";
                                prepareNextUpdate("failure");
                                break;
                            // The run stops here without reaching the summary. The flag is set to
                            // non-empty text and the screen is reset with the log kept.
                            case "occurError":
                                dt.Stop();
                                doUpdateImageAfterAction = "上傳失敗";
                                notBegin(false);
                                break;
                            default:
                                break;
                        }
                    });
                    // Started after the upload has been issued. Any result set by then is picked
                    // up on the first tick, one second later.
                    dt.Start();
                }
                else
                {
                    // No photo: the record is posted directly.
                    updateUserBook();
                }
            }
            else
            {
                // Saves the remaining (failed) records once more before the screen resets, and
                // notBegin then recounts them for the label.
                oub.writeFile();
                notBegin(true);
                String msg = "";
                // An empty flag gives the counts of records and images that succeeded or failed.
                // Otherwise the flag's text is shown in place of the summary.
                if (doUpdateImageAfterAction == "")
                {
                    msg = String.Format("上傳帳目\r\n成功筆數 {0}\r\n失敗筆數 {1}\r\n\r\n上傳圖片\r\n成功筆數 {2}\r\n失敗筆數 {3}", successRecords, failRecords, successImages, failImages);
                }
                else
                {
                    msg = doUpdateImageAfterAction;
                }
                MessageBox.Show(msg, "上傳報告", MessageBoxButton.OK);
            }
        }

        private void uploadImg()
        {
            uploadStatus.Text = "正在上傳圖片檔案...";
            request = null;
            uploadMemStream = null;
            GC.Collect();
            // Each photo upload gets its own request. The body is built completely in memory
            // first, because its byte length is needed for Content-Length before the stream is
            // opened.
            request = (HttpWebRequest)HttpWebRequest.CreateHttp(ClassMainData.sysAPIUrluploadImg);
            uploadMemStream = new MemoryStream();

            Random random = new Random();
            // Server-side file name made of two random numbers. It is independent of the local
            // file name read below.
            String r1 = "WP7_" + random.Next(99999999).ToString() + "_" + random.Next(99999999).ToString() + ".jpg";
            String curUID = tmpub.Items[0].uid;

            String myDelimiter = "---------------------------7d935033608e2";

            String msgContent = "";
            // Running total of every byte written to uploadMemStream, so it ends equal to the body
            // length sent as Content-Length.
            int endlLength = 0;
            msgContent = String.Format("--{0}\r\n", myDelimiter);
            // Each part is measured as UTF-8 bytes, not characters, because the header must count
            // bytes and non-ASCII account names take more than one byte per character.
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            msgContent = String.Format("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            msgContent = String.Format("{0}\r\n", Settings.loginAccount.Value);
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);

            msgContent = String.Format("--{0}\r\n", myDelimiter);
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            msgContent = String.Format("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);

            msgContent = String.Format("--{0}\r\n", myDelimiter);
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            msgContent = String.Format("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);

            msgContent = String.Format("--{0}\r\n", myDelimiter);
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            msgContent = String.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", "zpic", r1);
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            msgContent = String.Format("Content-Type: image/jpeg\r\n\r\n");
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            //以上部分先讀入MemoryStream

            String p1 = String.Format("UMPhoto{0}.jpg", curUID);
            // The photo is looked up in isolated storage under a name built from the record's uid,
            // not from pphoto.
            String p2 = @"\" + p1;

            //開始讀取檔案
            using (IsolatedStorageFile loc = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // If the file is missing, the zpic part is sent with an empty body and the request
                // still goes out.
                if (loc.FileExists(p2))
                {  //如果寫入檔不存在就停止
                    using (IsolatedStorageFileStream str = new IsolatedStorageFileStream(p2, FileMode.Open, loc))
                    {
                        // The buffer is sized to the whole file, and the same count is added to
                        // endlLength so the header matches what is written.
                        byte[] buf = new byte[str.Length];
                        str.Read(buf, 0, buf.Length);
                        endlLength += buf.Length;
                        uploadMemStream.Write(buf, 0, buf.Length);
                    }
                }
            }

            //繼續讀入MemoryStream
            msgContent = String.Format("\r\n");
            // Ends the file part and writes the closing delimiter. These bytes are counted too.
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            msgContent = String.Format("--{0}\r\n", myDelimiter);
            endlLength += Encoding.UTF8.GetBytes(msgContent).Length;
            uploadMemStream.Write(Encoding.UTF8.GetBytes(msgContent), 0, Encoding.UTF8.GetBytes(msgContent).Length);
            //讀入MemoryStream完畢

            request.Headers[HttpRequestHeader.ContentLength] = endlLength.ToString();
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + myDelimiter;

            // The request stream is opened asynchronously, and control returns to the timer in
            // prepareNextUpdate while the send is in progress.
            request.BeginGetRequestStream(new AsyncCallback(GetReqCallback), request);

        }

        private void GetReqCallback(IAsyncResult asyncResult)
        {
            // The request comes back through AsyncState, which is why it was passed as the state
            // argument.
            HttpWebRequest webRequest = (HttpWebRequest)asyncResult.AsyncState;
            try
            {
                Stream reqStream = webRequest.EndGetRequestStream(asyncResult);

                // Copies the whole prepared body in one step. WriteTo ignores the stream position,
                // so the position left by building does not matter.
                uploadMemStream.WriteTo(reqStream);
                reqStream.Close();

                webRequest.BeginGetResponse(new AsyncCallback(GetRespCallback), webRequest);
            }
            catch (Exception ex)
            {
                // This callback is not on the UI thread, so the message box is marshalled through
                // UIThread.Invoke.
                UIThread.Invoke(() =>
                {
                    showMsg(String.Format("錯誤訊息:{0} ({1})", "請確認您的手機可以連上網路", ex.Message));
                });
                // Signals the waiting timer to stop the run.
                doUpdateImageAfterAction = "occurError";
            }
        }

        private void GetRespCallback(IAsyncResult asyncResult)
        {
            String pTitle = "";
            String updateStatus = "";
            String strResult = "";
            // Maps the record type to a display label for the log. Unknown types get a fallback
            // label.
            switch (tmpub.Items[0].ztype)
            {
                case "EXP": pTitle = "消費"; break;
                case "INC": pTitle = "收入"; break;
                case "TRANS": pTitle = "轉帳"; break;
                default: pTitle = "不明"; break;
            }
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)asyncResult.AsyncState;
                // EndGetResponse completes the async request. Anything it throws lands in the
                // outer catch and stops the run.
                HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asyncResult);
                using (StreamReader httpWebStreamReader = new StreamReader(response.GetResponseStream()))
                {
                    strResult = httpWebStreamReader.ReadToEnd();
                }
                // Only a 200 response is parsed as an upload result. Status 400 is read as an
                // error body, and any other status stops the run silently.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    uploadImg resJObj = new uploadImg();
                    using (MemoryStream mem = new MemoryStream(Encoding.UTF8.GetBytes(strResult)))
                    {
                        var serializer = new DataContractJsonSerializer(typeof(uploadImg));
                        resJObj = (uploadImg)serializer.ReadObject(mem);
                        // The image endpoint's success marker is compared case-sensitively to
                        // lowercase "ok".
                        if (resJObj.success_text == "ok")
                        {
                            updateStatus = String.Format("{0}:{1} 上傳圖片 UID:{2} {3}", pTitle, tmpub.Items[0].zmoney, resJObj.uid, resJObj.srcname);
                            UIThread.Invoke(() =>
                            {
                                insertUpdateLog(updateStatus, true);
                            });
                            // The server's image uid is stored on the copy so that the record
                            // posted next carries it.
                            tmpub.Items[0].pimguid = resJObj.uid;
                            // Set last, after pimguid, so that the timer does not post the record
                            // before the uid is stored.
                            doUpdateImageAfterAction = "updateUserBook";
                        }
                        else
                        {
                            updateStatus = String.Format("{0}:{1} 上傳圖片 失敗", pTitle, tmpub.Items[0].zmoney, resJObj.srcname, resJObj.uid);
                            UIThread.Invoke(() =>
                            {
                                insertUpdateLog(updateStatus, false);
                            });
                            // The timer will count an image failure and skip this record.
                            doUpdateImageAfterAction = "updateUserBookfailure";
                        }
                    }
                }
                else if ((int)response.StatusCode == 400)
                {
                    String jsonTXT = strResult;
                    String errUp = "{\"error_text\":";
                    // Only a body that starts exactly with the error_text key is parsed as
                    // ClassLoginError. Any other 400 body gets the generic connectivity message.
                    if (jsonTXT.IndexOf("{\"error_text\":") == 0)
                    {
                        MemoryStream m1 = new MemoryStream(Encoding.UTF8.GetBytes(jsonTXT));
                        var js1 = new DataContractJsonSerializer(typeof(ClassLoginError));
                        ClassLoginError resJObj = (ClassLoginError)js1.ReadObject(m1);
                        m1.Close();

                        jsonTXT = jsonTXT.Replace(errUp, "");
                        jsonTXT = jsonTXT.Replace("}", "");
                        String gooddata = String.Format("錯誤訊息:{0}", resJObj.error_text);
                        UIThread.Invoke(() => showMsg(gooddata));
                    }
                    else
                    {
                        String gooddata = String.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                        UIThread.Invoke(() => showMsg(gooddata));
                    }

                    // Every 400 response stops the run, whichever message was shown.
                    doUpdateImageAfterAction = "occurError";
                }
                else
                {
                    doUpdateImageAfterAction = "occurError";
                }
            }
            catch (Exception ex)
            {
                UIThread.Invoke(() =>
                {
                    showMsg(String.Format("錯誤訊息:{0} ({1})", "請確認您的手機可以連上網路", ex.Message));
                });
                // Any exception while reading or parsing the response also stops the run.
                doUpdateImageAfterAction = "occurError";
            }
        }

        private void showMsg(String msg)
        {
            MessageBox.Show(msg, "操作錯誤", MessageBoxButton.OK);
        }

        private void doingNextUpdate()
        {
            // Posts another record if the index is still inside oub, otherwise shows a plain
            // confirmation.
            if (currentRecords < oub.Items.Count)
            {
                updateUserBook();
            }
            else
            {
                MessageBox.Show("OK");
            }
        }

        private void updateUserBook()
        {
            uploadStatus.Text = "正在上傳帳目資料...";
            // A fresh WebClient is made for each record so that the += below attaches exactly one
            // completion handler.
            webClient = null;
            GC.Collect();
            webClient = new WebClient();
            String kb = "";

            String myDelimiter = "---------------------------7d935033608e2";
            StringBuilder sb1 = new StringBuilder();
            sb1.AppendFormat("--{0}\r\n", myDelimiter);
            sb1.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n", "username");
            sb1.AppendFormat("{0}\r\n", Settings.loginAccount.Value);
            sb1.AppendFormat("--{0}\r\n", myDelimiter);
            sb1.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "password", Settings.loginPassword.Value);
            sb1.AppendFormat("--{0}\r\n", myDelimiter);
            sb1.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "api_key", "YOUR_API_KEY");

            // These changes touch only the copy in tmpub: wid gets the current tick count, uid is
            // set to "-1", and the photo name is cleared before it is serialized.
            tmpub.Items[0].wid = DateTime.Now.Ticks.ToString();
            tmpub.Items[0].uid = "-1";
            tmpub.Items[0].pphoto = "";
            // Serializes the whole one-item list, so the records field carries a JSON array with a
            // single element.
            var js1 = new DataContractJsonSerializer(typeof(List<ClassUserBookNode>));
            // 将对象序列换成json格式
            MemoryStream ms = new MemoryStream();
            js1.WriteObject(ms, tmpub.Items);
            byte[] buffer = ms.ToArray();
            ms.Close();
            // json格式转换为字符串
            String js1Str = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);

            sb1.AppendFormat("--{0}\r\n", myDelimiter);
            // The JSON is embedded as plain text in the form field, which matches the UTF-8 byte
            // count used for Content-Length.
            sb1.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "records", js1Str);
            sb1.AppendFormat("--{0}\r\n", myDelimiter);
            // urAction is fixed to "NEW" for every record sent from this page.
            sb1.AppendFormat("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}\r\n", "urAction", "NEW");
            sb1.AppendFormat("--{0}\r\n", myDelimiter);

            kb = sb1.ToString();
            // The length is the UTF-8 byte count of the body, not kb.Length. For example, a
            // Chinese character counts as 1 in Length but as 3 bytes here.
            webClient.Headers[HttpRequestHeader.ContentLength] = Encoding.UTF8.GetByteCount(kb).ToString();
            webClient.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + myDelimiter;
            UriBuilder a1 = new UriBuilder(ClassMainData.sysAPIUrlupdateUserBook);
 
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(updateUserBook_UploadStringComplete);
            // Completion arrives in updateUserBook_UploadStringComplete, which calls
            // prepareNextUpdate and continues the chain.
            webClient.UploadStringAsync(a1.Uri, "POST", kb);
        }

        private void updateUserBook_UploadStringComplete(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                // Rethrowing e.Error sends a WebException to the outer handler below.
                if (e.Error != null) throw e.Error;
                if (e.Result != null)
                {
                    String pTitle = "";
                    String updateStatus = "";
                    switch (tmpub.Items[0].ztype)
                    {
                        case "EXP": pTitle = "消費"; break;
                        case "INC": pTitle = "收入"; break;
                        case "TRANS": pTitle = "轉帳"; break;
                        default: pTitle = "不明"; break;
                    }
                    try
                    {
                        // Built before parsing, so the log line shows the type label and amount
                        // whichever way the result goes.
                        updateStatus = String.Format("{0}:{1}", pTitle, tmpub.Items[0].zmoney);
                        updateUserBook resJObj = new updateUserBook();
                        using (MemoryStream mem = new MemoryStream(Encoding.UTF8.GetBytes(e.Result)))
                        {
                            var serializer = new DataContractJsonSerializer(typeof(updateUserBook));
                            resJObj = (updateUserBook)serializer.ReadObject(mem);
                            // The record endpoint's success marker is compared case-sensitively to
                            // uppercase "OK". Any other value counts the record as failed.
                            if (resJObj.success_text == "OK")
                            {
                                insertUpdateLog(updateStatus, true);
                                prepareNextUpdate("Success");
                            }
                            else 
                            {
                                insertUpdateLog(updateStatus, false);
                                // A rejected record stays in oub and the run continues with the
                                // next one.
                                prepareNextUpdate("failure");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A response that cannot be parsed stops the run. The log is kept, and
                        // prepareNextUpdate is not called.
                        MessageBox.Show(String.Format("錯誤訊息:{0}\r\n\r\n堆疊:{1}", ex.Message.ToString(), ex.StackTrace.ToString()));
                        notBegin(false);
                    }
                }
            }
            catch (WebException webEx)
            {
                // A cancelled request gets its own message. The run stops and the log is kept.
                if (webEx.Status == WebExceptionStatus.RequestCanceled)
                {
                    MessageBox.Show("Looks like your request was interrupted by tombstoning");
                    notBegin(false);
                }
                else
                {
                    // If there is no response, an empty stream is read instead, so the generic
                    // message is shown.
                    HttpWebResponse response = (HttpWebResponse)webEx.Response;
                    var status = response == null ? 0 : response.StatusCode;
                    using (StreamReader reader = new StreamReader(response == null ? Stream.Null : response.GetResponseStream()))
                    {
                        String resStr = reader.ReadToEnd();
                        String errUp = "{\"error_text\":";
                        String errTXT = "";
                        // Same error_text check as the image path: a body starting with that key
                        // is parsed for its message.
                        if (resStr.IndexOf("{\"error_text\":") == 0)
                        {
                            MemoryStream m1 = new MemoryStream(Encoding.UTF8.GetBytes(resStr));
                            var js1 = new DataContractJsonSerializer(typeof(ClassLoginError));
                            ClassLoginError resJObj = (ClassLoginError)js1.ReadObject(m1);
                            m1.Close();

                            resStr = resStr.Replace(errUp, "");
                            resStr = resStr.Replace("}", "");
                            errTXT = String.Format("錯誤訊息:{0}", resJObj.error_text);
                        }
                        else
                        {
                            errTXT = String.Format("錯誤訊息:{0}", "請確認您的手機可以連上網路");
                        }
                        MessageBox.Show(errTXT);
                        // Every web error ends the run here, and the unsent records remain in oub.
                        notBegin(false);
                    }
                }
            }
        }
    }
}
