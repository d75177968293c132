/// <summary>
/// Each name is the table Language loads, as "Localization/DE"; EN is the fallback.
/// </summary>
public enum LanguageCode
{
	EN,
	DE,
	FR,
	ES,
	IT,
	PT
}
