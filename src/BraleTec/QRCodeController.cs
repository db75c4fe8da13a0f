/*
 * Opens the QR code page in two ways. ScanQrCode awaits it and returns the read text, while Scan
 * pushes it modally and hands the outcome to the caller's callbacks. Exceptions go to the injected
 * error handler.
 */
using BraleTec.View;

namespace BraleTec
{
	class QRCodeController
	{
		private ErrorHandlerController ErrorHandler;

		public QRCodeController(ErrorHandlerController econ)
		{
			ErrorHandler = econ;
		}

		public async Task<string> ScanQrCode(Page page)
		{
			try
			{
				QrCodePage qrcodepage = new QrCodePage();
				// The push returns as soon as the page shows, so the result is awaited until the
				// page reads a code or is left.
				TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
				// TrySetResult keeps only the first of the two signals; the read data is taken
				// from the page afterwards, not from this callback.
				qrcodepage.ContinueWith = data => done.TrySetResult(true);
				qrcodepage.Disappearing += (s, e) => done.TrySetResult(false);

				await page.Navigation.PushAsync(qrcodepage);
				await done.Task;

				if (qrcodepage.BarcodeReadSuccess)
				{
					return qrcodepage.Data;
				}
				else
				{
					return string.Empty;
				}
			}
			catch (Exception ex)
			{
				ErrorHandler.SendError(ex);
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns once the page is shown; results arrive later through continueWith or cancelled.
		/// </summary>
		public async Task Scan(Action<string> continueWith,Action cancelled,Page parent)
		{
			try
			{
				QrCodePage qrCodePage = new QrCodePage()
				{
					ContinueWith = continueWith, BackButtonPressed = cancelled
                };

				await parent.Navigation.PushModalAsync(qrCodePage);
            }
            catch (Exception ex)
			{
				ErrorHandler.SendError(ex);
			}
		}
	}
}
