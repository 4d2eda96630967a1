/*
 * Opens a full-screen QR scanner over a page and hands the decoded text back as a key and a value.
 * The constructor starts StartScanner at once. StartScanner builds a ZXing scanner page with an
 * overlay and gallery, torch and close buttons, and pushes it modally inside a NavigationPage.
 * Camera scans and gallery pictures both pass through QRCommands, which splits the text at colons,
 * turns an app-scheme profile link into a decrypted ProfileID and calls ResultFromQR.
 */
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using System;
using System.Linq;
using Xamarin.Forms;
using Community.Views;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;


namespace Community.Services
{
    public class QRScanner
    {
        Page page;
        string AppAsemblyName;
        /// <summary>
        /// Receives (key, value): the first two colon-separated parts of a scan, ("ProfileID",
        /// decrypted text) for a profile link, or ("", "") when the scanner is closed.
        /// </summary>
        public Action<string, string> ResultFromQR { get; set; }

        public QRScanner(Page page, string AsemblyName)
        {
            this.page = page;
            this.AppAsemblyName = AsemblyName;
            StartScanner();
        }

        /// <summary>
        /// Because this is async void, any failure while building or pushing the scanner ends in
        /// the empty catch, and the caller is not told.
        /// </summary>
        async void StartScanner()
        {
            try
            {
                var options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = false,
                    UseFrontCameraIfAvailable = false,
                    TryHarder = true
                };

                var customOverlay = new ZXingDefaultOverlay
                {
                    TopText = "Scan QR Code",
                    BottomText = @"Place the red line over the barcode you'd like to scan.",
                };
                customOverlay.BindingContext = customOverlay;

                //Launch custom ZXing scanner page with the options set
                var scannerPage = new ZXingScannerPage(options, customOverlay)
                {
                    IsTorchOn = true,
                    HasTorch = true
                };
                scannerPage = new ZXingScannerPage(null, customOverlay);

                // The overlay's flash button and the torch toolbar item both toggle the torch of
                // the same scanner page.
                customOverlay.FlashButtonClicked += (sender, e) =>
                {
                    scannerPage.ToggleTorch();
                };

                scannerPage.OnScanResult += (result) =>
                {
                    // Scanning stops at the first result, so a code the camera reports again
                    // before the queued action below runs is not handled twice.
                    if (!scannerPage.IsScanning) return;
                    scannerPage.IsScanning = false;
                    // Only do things on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (result.ToString().Split(':').Count() > 0)
                        {
                            // Reports the result before popping; QRCommands may show an error
                            // alert instead of calling ResultFromQR.
                            QRCommands(result.ToString());

                            scannerPage.IsScanning = false;
                            // Removes the modal NavigationPage pushed at the end of StartScanner.
                            await page.Navigation.PopModalAsync();
                        }
                    });
                };

                ToolbarItem tbPicture = new ToolbarItem
                {
                    IconImageSource = ImageSource.FromResource(AppAsemblyName + "Images.icon_toolbar_gallery.png"),
                };

                // Add handler
                tbPicture.Clicked += (s, ex) =>
                {
                    // Scanning is stopped first, so a code seen while the modal closes is dropped
                    // by the IsScanning check in OnScanResult.
                    scannerPage.IsScanning = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The scanner is dismissed before the permission prompt and the photo
                        // picker, so they open over the calling page.
                        await page.Navigation.PopModalAsync();

                        try
                        {
                            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                            // Without storage permission it asks for it, first showing an
                            // explanation when the platform says a rationale is due; a refusal
                            // ends the handler silently.
                            if (status != PermissionStatus.Granted)
                            {
                                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                                {
                                    await page.DisplayAlert("Storage Permission", "Allow access your Storage", "OK");
                                }
                                status = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                            }

                            // first check if you already have a permission 
                            if (status == PermissionStatus.Granted)
                            {
                                await CrossMedia.Current.Initialize();
                                if (!CrossMedia.Current.IsPickPhotoSupported || !CrossMedia.Current.IsTakePhotoSupported)
                                {
                                    await page.DisplayAlert("No Gallary", ":( Gallery not avaialble.", "OK");
                                    return;
                                }
                                var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                                {
                                    SaveMetaData = true
                                });
                                if (file == null)
                                    return;

                                // Decoding a still image is left to the platform's CustomInterface
                                // registration; any exception there, or from calling ToString on a
                                // null result, is shown in the Error alert.
                                var sResult = DependencyService.Get<CustomInterface>().GetQRCodeFromImage(file.Path);

                                QRCommands(sResult.ToString());

                            }

                        }
                        catch (Exception exc)
                        {
                            await page.DisplayAlert("Error", exc.Message, "OK");
                        }



                    });
                };

                ToolbarItem tbClose = new ToolbarItem
                {
                    IconImageSource = ImageSource.FromResource(AppAsemblyName + "Images.icon_toolbar_close.png"),
                };

                // Add handler
                tbClose.Clicked += (s, ex) =>
                {
                    scannerPage.IsScanning = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        ResultFromQR("", "");
                        await page.Navigation.PopModalAsync();

                    });
                };

                // Create ToolbarItem
                ToolbarItem tbTorch = new ToolbarItem
                {
                    IconImageSource = ImageSource.FromResource(AppAsemblyName + "Images.icon_toolbar_tourch.png"),
                };
                // Add handler
                tbTorch.Clicked += (s, ex) =>
                {
                    scannerPage.ToggleTorch();
                };

                // Add the ToolbarItem to page
                NavigationPage nav = new NavigationPage(scannerPage);
                nav.ToolbarItems.Add(tbPicture);
                nav.ToolbarItems.Add(tbTorch);
                nav.ToolbarItems.Add(tbClose);

                await page.Navigation.PushModalAsync(nav);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Splits on every colon but reports only the first two parts: "a:b:c" gives ("a", "b"),
        /// while text without a colon shows "Wrong QR Code".
        /// </summary>
        void QRCommands(string commandlist)
        {
            string[] parts = commandlist.Split(':');
            // A scheme equal to InitData.DataScheme, compared case-insensitively, marks an app
            // link, which is then parsed as an absolute URI.
            if (parts[0].ToUpper() == InitData.DataScheme.ToUpper())
            {
                Uri uri = new Uri(commandlist, UriKind.Absolute);
                string s = uri.PathAndQuery.Trim('/');
                if (uri.Host.ToUpper() == "PROFILE")
                {
                    parts[0] = "ProfileID";
                    parts[1] = InitData.Decrypt(s);
                }

            }

            if (parts.Count() > 1)
            {
                ResultFromQR(parts[0], parts[1]);
            }
            else
            {
                page.DisplayAlert("Error", "Wrong QR Code", "Close");
            }
        }

    }
}
