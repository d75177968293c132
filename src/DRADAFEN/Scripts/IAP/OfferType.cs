/*
 * Regular or sale offer; package lookups match the offer exactly, never both.
 */
namespace DRADAFEN
{
	public enum OfferType
	{
		none,
		sale
	}
}
