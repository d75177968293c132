using Jalbelio.Framework.Modules;
using Jalbelio.Currencies;
using Jalbelio.Currencies.Converters;

/// <summary>
/// The diamonds to magic conversion: conversion_rate magic per diamond, from conversion_min_value diamonds on.
/// </summary>
[System.Serializable]
public class ConverterDiamondsToMagicMHModule : MHModule
{
	public MHModuleProperty conversion_min_value = new MHModuleProperty("conversion_min_value", 10);
	public MHModuleProperty conversion_rate = new MHModuleProperty("conversion_rate", "0.1");

	public override void AtStartApp()
	{
		if (!enabled.AsBool)
		{
			return;
		}

		CurrencyConverter<Currency.Diamonds, Currency.Magic> converter =
			new CurrencyConverter<Currency.Diamonds, Currency.Magic>(conversion_rate.AsFloat, conversion_min_value.AsInt);
		converter.ToString();
	}
}
