/*
 * Wraps a receipt and exposes its raw data as Bytes for binding.
 */
using GartaRio.Model;

namespace BraleTec.ViewModels
{
    public class ReceiptViewModel
    {
        public ReceiptViewModel(Receipt receipt)
        {
            Receipt = receipt;
        }

        public Receipt Receipt { get; }

        public byte[] Bytes => Receipt.Data;
    }
}
