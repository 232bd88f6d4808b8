/// <summary>
/// Language values are numbered in declaration order starting from Danish as 0, so for example
/// EnglishUS is 3 and Swedish is 16.
/// </summary>
public enum Language
{
    Danish = 0,
    German,
    EnglishUK,
    EnglishUS,
    SpanishLatinAmerica,
    Spanish,
    FrenchCanada,
    French,
    Italian,
    Dutch,
    Norwegian,
    Polish,
    PortugueseBrazil,
    Portuguese,
    Russian,
    Finnish,
    Swedish
}
