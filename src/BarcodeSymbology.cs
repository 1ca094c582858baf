/*
 * Barcode symbologies a page UUID can carry; None means unset.
 */
namespace BaXter
{
	public enum BarcodeSymbology { None = 0, ITF = 0x100, Code128 = 0x10, EAN = 0x80 };
}
