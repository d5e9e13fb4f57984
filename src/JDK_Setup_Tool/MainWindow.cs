/*
 * Runs a WPF window that checks whether a phone number is activated with a remote service before
 * installing a chosen JDK major version. When the number is not activated, it shows a payment QR
 * code and polls until activation appears. InstallButton_Click validates the input, asks
 * ActivationService, and then either installs through InstallActivatedJdkAsync or opens the
 * overlay through ShowActivationOverlayAsync. The overlay requests an order from PaymentService,
 * loads the returned image and starts a three-second DispatcherTimer whose ticks recheck
 * activation using the pending phone and version fields, which StopPaymentPolling clears.
 * PaymentService posts a form and maps the JSON reply onto PaymentCreateResponse with
 * data-contract serialization.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace JDK_Setup_Tool
{
    public partial class MainWindow : Window
    {
        private readonly ActivationService activationService = new ActivationService();
        private readonly PaymentService paymentService = new PaymentService();
        private readonly JdkInstaller installer = new JdkInstaller();
        /// <summary>
        /// Drives activation polling while the payment overlay is open. It is started only after a
        /// QR image load has begun, and it is stopped by StopPaymentPolling.
        /// </summary>
        private readonly DispatcherTimer paymentStatusTimer;
        /// <summary>
        /// Pending phone and version captured when the overlay opens, so each tick knows what to
        /// check and what to install. A null phone number makes ticks return immediately.
        /// </summary>
        private string pendingPaymentPhoneNumber;
        private int pendingPaymentMajorVersion;
        /// <summary>
        /// Set once a tick sees activation, so later ticks skip their work. StopPaymentPolling
        /// resets it to false.
        /// </summary>
        private bool paymentInstallStarted;

        public MainWindow()
        {
            InitializeComponent();
            paymentStatusTimer = new DispatcherTimer();
            // Each tick makes one activation request, so a successful payment is noticed within
            // about three seconds plus the request time.
            paymentStatusTimer.Interval = TimeSpan.FromSeconds(3);
            paymentStatusTimer.Tick += PaymentStatusTimer_Tick;
        }

        private async void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            string phoneNumber = PhoneNumberTextBox.Text.Trim();
            // Accepts exactly eleven digits starting with 1, checked after trimming. A ten-digit
            // string, or one starting with 2, fails and nothing is sent.
            if (!Regex.IsMatch(phoneNumber, "^1\\d{10}$"))
            {
                SetStatus("请输入正确的 11 位手机号码。", true);
                return;
            }

            int majorVersion;
            if (!TryGetSelectedMajorVersion(out majorVersion))
            {
                SetStatus("请选择要安装的 JDK 版本。", true);
                return;
            }

            // Clears any pending phone and version from an earlier overlay, so its timer cannot
            // start an install for stale input while this new check runs.
            StopPaymentPolling();
            InstallButton.IsEnabled = false;
            InstallButton.Content = "查询中...";
            InstallProgressBar.Visibility = Visibility.Collapsed;
            InstallProgressBar.IsIndeterminate = false;
            InstallProgressBar.Value = 0;
            SetStatus("正在查询手机号激活状态...", false);

            try
            {
                ActivationCheckResponse response = await activationService.CheckActivationAsync(phoneNumber);
                if (!response.Success)
                {
                    // Uses the server's message when it has one, otherwise the generic failure
                    // text.
                    SetStatus(string.IsNullOrWhiteSpace(response.Message) ? "激活状态查询失败。" : response.Message, true);
                    return;
                }

                if (!response.Activated)
                {
                    // This call returns once the QR code is requested and polling has started. It
                    // does not wait for payment, so the finally block below re-enables the button
                    // while the overlay stays open.
                    await ShowActivationOverlayAsync(phoneNumber, majorVersion);
                    return;
                }

                await InstallActivatedJdkAsync(majorVersion, "手机号已激活，正在准备安装 JDK " + majorVersion + "...");
            }
            catch (Exception ex)
            {
                InstallProgressBar.IsIndeterminate = false;
                SetStatus("请求失败：" + ex.Message, true);
            }
            finally
            {
                // Re-enables the button unless its label still holds the installing text set by
                // InstallActivatedJdkAsync.
                if (InstallButton.Content == null || !InstallButton.Content.ToString().Contains("安装中"))
                {
                    InstallButton.IsEnabled = true;
                    InstallButton.Content = "立即安装";
                }
            }
        }

        private void ChooseVersionButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops polling and drops the pending request, so closing the overlay this way can no
            // longer trigger an install.
            StopPaymentPolling();
            ActivationOverlay.Visibility = Visibility.Collapsed;
            VersionComboBox.Focus();
        }

        /// <summary>
        /// Runs on the UI thread at each timer tick. Any request failure or non-activated reply
        /// simply waits for the next tick.
        /// </summary>
        private async void PaymentStatusTimer_Tick(object sender, EventArgs e)
        {
            if (paymentInstallStarted || string.IsNullOrWhiteSpace(pendingPaymentPhoneNumber))
            {
                return;
            }

            try
            {
                ActivationCheckResponse response = await activationService.CheckActivationAsync(pendingPaymentPhoneNumber);
                if (!response.Success || !response.Activated)
                {
                    return;
                }

                paymentInstallStarted = true;
                // The version is copied before StopPaymentPolling, because that call resets the
                // pending version to 0.
                int majorVersion = pendingPaymentMajorVersion;
                StopPaymentPolling();
                ActivationOverlay.Visibility = Visibility.Collapsed;
                await InstallActivatedJdkAsync(majorVersion, "支付成功，正在准备安装 JDK " + majorVersion + "...");
            }
            catch
            {
                // Polling failures are ignored and retried in the next tick.
            }
        }

        private async Task ShowActivationOverlayAsync(string phoneNumber, int majorVersion)
        {
            ActivationOverlay.Visibility = Visibility.Visible;
            PaymentQrImage.Source = null;
            PaymentQrImage.Visibility = Visibility.Collapsed;
            PaymentQrStatusTextBlock.Visibility = Visibility.Visible;
            PaymentQrStatusTextBlock.Text = "正在获取付款码...";
            pendingPaymentPhoneNumber = phoneNumber;
            pendingPaymentMajorVersion = majorVersion;
            // Resetting the flag lets the new overlay's ticks act; the phone and version must be
            // set before the timer starts.
            paymentInstallStarted = false;

            try
            {
                PaymentCreateResponse response = await paymentService.CreateAlipayOrderAsync(phoneNumber);
                if (!response.Success)
                {
                    PaymentQrStatusTextBlock.Text = string.IsNullOrWhiteSpace(response.Message)
                        ? "付款码获取失败，请稍后重试。"
                        : response.Message;
                    return;
                }

                // The order endpoint can report that the number is already activated, in which
                // case the install starts directly and no QR code or polling is used.
                if (response.Activated)
                {
                    ActivationOverlay.Visibility = Visibility.Collapsed;
                    await InstallActivatedJdkAsync(majorVersion, "手机号已激活，正在准备安装 JDK " + majorVersion + "...");
                    return;
                }

                // Prefers the image URL and falls back to the qrcode field; if both are blank, the
                // overlay shows an error and polling never starts.
                string imageUrl = string.IsNullOrWhiteSpace(response.ImageUrl)
                    ? response.QrCode
                    : response.ImageUrl;
                if (string.IsNullOrWhiteSpace(imageUrl))
                {
                    PaymentQrStatusTextBlock.Text = "支付接口未返回二维码图片，请联系客服。";
                    return;
                }

                // A string that is not an absolute URI after normalizing makes the Uri constructor
                // throw, and the catch below shows it as a failure.
                LoadPaymentQrImage(NormalizeImageUrl(imageUrl));
                paymentStatusTimer.Start();
            }
            catch (Exception ex)
            {
                PaymentQrStatusTextBlock.Text = "付款码获取失败：" + ex.Message;
            }
        }

        private async Task InstallActivatedJdkAsync(int majorVersion, string readyMessage)
        {
            InstallButton.IsEnabled = false;
            InstallButton.Content = "查询成功";
            InstallProgressBar.Visibility = Visibility.Collapsed;
            InstallProgressBar.IsIndeterminate = false;
            InstallProgressBar.Value = 0;
            SetStatus(readyMessage, false);
            // Yields so the "query succeeded" state is drawn before the label switches to
            // installing.
            await RefreshUiAsync();

            InstallButton.Content = "安装中...";
            InstallProgressBar.Visibility = Visibility.Visible;
            InstallProgressBar.Value = 0;
            InstallProgressBar.IsIndeterminate = true;
            SetStatus("准备安装环境，请稍候...", false);
            await RefreshUiAsync();

            try
            {
                // Created on the UI thread, so Progress<T> posts each report back to it. Percent
                // is clamped to 0–100, so a report of 120 shows 100 and -5 shows 0.
                Progress<InstallProgress> progress = new Progress<InstallProgress>(value =>
                {
                    InstallProgressBar.IsIndeterminate = value.IsIndeterminate;
                    if (!value.IsIndeterminate)
                    {
                        InstallProgressBar.Value = Math.Max(0, Math.Min(100, value.Percent));
                    }
                    SetStatus(value.Message, false);
                });

                InstallResult result = await installer.InstallAsync(majorVersion, progress);
                // Forces a full bar on success, whatever the last reported percent was.
                InstallProgressBar.IsIndeterminate = false;
                InstallProgressBar.Value = 100;
                SetStatus("安装成功：" + result.JavaVersion + "。安装目录：" + result.InstallDirectory, false);
            }
            catch (Exception ex)
            {
                InstallProgressBar.IsIndeterminate = false;
                SetStatus("安装失败：" + ex.Message, true);
            }
            finally
            {
                // Always re-enables the button, whether the install succeeded or threw.
                InstallButton.IsEnabled = true;
                InstallButton.Content = "立即安装";
            }
        }

        /// <summary>
        /// Reads the major version from the selected item's text: "JDK 17" or "JDK 21 (LTS)" gives
        /// 17 or 21, while "JDK17" fails because at least one whitespace is required. On failure,
        /// majorVersion stays 0.
        /// </summary>
        private bool TryGetSelectedMajorVersion(out int majorVersion)
        {
            majorVersion = 0;
            ComboBoxItem selectedItem = VersionComboBox.SelectedItem as ComboBoxItem;
            if (selectedItem == null || selectedItem.Content == null)
            {
                return false;
            }

            Match match = Regex.Match(selectedItem.Content.ToString(), "JDK\\s+(\\d+)");
            // TryParse also fails, and leaves 0, when the digits overflow an int.
            return match.Success && int.TryParse(match.Groups[1].Value, out majorVersion);
        }

        private void LoadPaymentQrImage(string imageUrl)
        {
            BitmapImage image = new BitmapImage();
            // Handlers are attached before EndInit, so a download that finishes during
            // initialization still reports. The image stays hidden behind the status text until
            // DownloadCompleted.
            image.DownloadCompleted += PaymentQrImage_DownloadCompleted;
            image.DownloadFailed += PaymentQrImage_DownloadFailed;
            image.BeginInit();
            // OnLoad reads the whole image into memory when it loads.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(imageUrl, UriKind.Absolute);
            image.EndInit();
            PaymentQrImage.Source = image;
        }

        private void PaymentQrImage_DownloadCompleted(object sender, EventArgs e)
        {
            PaymentQrStatusTextBlock.Visibility = Visibility.Collapsed;
            PaymentQrImage.Visibility = Visibility.Visible;
        }

        private void PaymentQrImage_DownloadFailed(object sender, ExceptionEventArgs e)
        {
            PaymentQrImage.Visibility = Visibility.Collapsed;
            PaymentQrStatusTextBlock.Visibility = Visibility.Visible;
            PaymentQrStatusTextBlock.Text = "付款码图片加载失败，请重试或联系客服。";
        }

        private static string NormalizeImageUrl(string imageUrl)
        {
            if (imageUrl.StartsWith("//", StringComparison.Ordinal))
            {
                return "https:" + imageUrl;
            }

            return imageUrl;
        }

        private void StopPaymentPolling()
        {
            paymentStatusTimer.Stop();
            pendingPaymentPhoneNumber = null;
            pendingPaymentMajorVersion = 0;
            paymentInstallStarted = false;
        }

        private void SetStatus(string message, bool isError)
        {
            InstallStatusTextBlock.Text = message;
            // Errors are drawn in red and normal messages in dark gray. A new brush is created on
            // every call.
            InstallStatusTextBlock.Foreground = isError
                ? new SolidColorBrush(Color.FromRgb(220, 38, 38))
                : new SolidColorBrush(Color.FromRgb(55, 65, 81));
        }

        /// <summary>
        /// Awaiting an empty delegate at Render priority lets pending layout and rendering run
        /// first. The 50 ms delay then keeps the new status visible briefly before work continues.
        /// </summary>
        private async Task RefreshUiAsync()
        {
            await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Render).Task;
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// JSON reply of the payment-order endpoint. Members are optional for the serializer, so a
    /// missing key leaves false or null; MainWindow reads Success, Activated, ImageUrl, QrCode and
    /// Message.
    /// </summary>
    [DataContract]
    internal sealed class PaymentCreateResponse
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "activated")]
        public bool Activated { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        [DataMember(Name = "out_trade_no")]
        public string OutTradeNo { get; set; }

        [DataMember(Name = "trade_no")]
        public string TradeNo { get; set; }

        [DataMember(Name = "payurl")]
        public string PayUrl { get; set; }

        [DataMember(Name = "qrcode")]
        public string QrCode { get; set; }

        [DataMember(Name = "img")]
        public string ImageUrl { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    internal sealed class PaymentService
    {
        private const string DefaultPaymentCreateUrl = "http://127.0.0.1:8000/create_payment.php";
        private const string UserAgent = "JDK Setup Tool/1.0";

        public async Task<PaymentCreateResponse> CreateAlipayOrderAsync(string phoneNumber)
        {
            // An app setting named PaymentCreateUrl overrides the built-in endpoint; a missing or
            // blank value uses the default.
            string url = System.Configuration.ConfigurationManager.AppSettings["PaymentCreateUrl"];
            if (string.IsNullOrWhiteSpace(url))
            {
                url = DefaultPaymentCreateUrl;
            }

            // The OR adds TLS 1.2 to the process-wide protocol flags while keeping those already
            // enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.UserAgent] = UserAgent;
                var values = new System.Collections.Specialized.NameValueCollection();
                values["phone"] = phoneNumber;
                // Sent as form fields in a POST body, alongside the phone number.
                values["type"] = "alipay";
                byte[] data;
                try
                {
                    data = await client.UploadValuesTaskAsync(new Uri(url), "POST", values);
                }
                catch (WebException ex)
                {
                    // Prefers the server's error body as the message, falls back to the exception
                    // text, and keeps the original exception as the inner one.
                    string message = ReadErrorResponse(ex);
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        message = ex.Message;
                    }
                    throw new InvalidOperationException("支付服务器请求失败：" + message, ex);
                }

                // The reply bytes are decoded as UTF-8 here and re-encoded as UTF-8 for the
                // serializer.
                return DeserializeResponse(Encoding.UTF8.GetString(data));
            }
        }

        private static PaymentCreateResponse DeserializeResponse(string json)
        {
            // A blank body is rejected explicitly. Malformed JSON instead surfaces as the
            // serializer's own exception.
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new InvalidOperationException("支付服务器返回为空。");
            }

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(PaymentCreateResponse));
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                PaymentCreateResponse response = serializer.ReadObject(stream) as PaymentCreateResponse;
                if (response == null)
                {
                    throw new InvalidOperationException("支付服务器返回格式无效。");
                }
                return response;
            }
        }

        /// <summary>
        /// Returns the full error body as UTF-8 text, or an empty string when there is no response
        /// or no stream, so the caller can fall back to the exception message.
        /// </summary>
        private static string ReadErrorResponse(WebException ex)
        {
            if (ex.Response == null)
            {
                return string.Empty;
            }

            using (Stream stream = ex.Response.GetResponseStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
