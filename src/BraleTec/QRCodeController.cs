using BraleTec.View;

namespace BraleTec
{
	/// <summary>
	/// Opens the scanner page on top of a caller's page and hands back what it read; errors go to
	/// the shared error handler.
	/// </summary>
	class QRCodeController
	{
		private ErrorHandlerController ErrorHandler;

		public QRCodeController(ErrorHandlerController econ)
		{
			ErrorHandler = econ;
		}

		/// <summary>
		/// Returns an empty string both when nothing was read and when pushing the page throws, so
		/// callers cannot tell the two apart.
		/// </summary>
		public async Task<string> ScanQrCode(Page page)
		{
			try
			{
				QrCodePage qrcodepage = new QrCodePage();

				await page.Navigation.PushAsync(qrcodepage);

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
		/// Callbacks are wired before the modal is pushed; the result arrives later through
		/// continueWith or cancelled, not through the returned task.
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
