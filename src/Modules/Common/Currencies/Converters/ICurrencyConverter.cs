namespace Jalbelio.Currencies.Converters
{
	/// <summary>
	/// Converts an amount of one currency into another at a rate.
	/// </summary>
	public interface ICurrencyConverter
	{
		/// <summary>
		/// How many units of the target currency availableFrom buys.
		/// </summary>
		int GetMaximumConvertableValue(int availableFrom);

		/// <summary>
		/// Takes fromAmount of the source currency and adds what it buys of the target currency.
		/// </summary>
		void Convert(int fromAmount);
	}
}
