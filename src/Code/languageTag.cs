/// <summary>
/// The languages of Locale.languagePrefix, in that order
/// </summary>
public enum languageTag {
	English,
	German,
	French
}
