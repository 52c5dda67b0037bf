/*
 * String extension methods that test or strip text with regular expressions. Each pattern is built
 * once by a RegexPatterns factory and kept in a static readonly field that every call reuses.
 * IsMatch searches anywhere in the input unless the pattern itself is anchored with ^ and $.
 */
using System;
using System.Text.RegularExpressions;

namespace Core;

public static partial class Aspects {

    /// <summary>
    /// The pattern is unanchored, so "1.2.3" matches and so does "v1.2.3-beta", because a
    /// digits-dot-digits-dot run only has to appear somewhere inside.
    /// </summary>
    private static readonly Regex _patVersion4NoV = RegexPatterns.Version4NotSupportV();
    /// <summary>
    /// 「123.456.789」のような <b>数字＋ドット×２</b> を含む文字列かどうかを判定する
    /// </summary>
    public static bool IsVersion4OrLower(this string input) => _patVersion4NoV.IsMatch(input);

    /// <summary>
    /// True as soon as one character falls outside digits, '.' and '-': "12-3.4" gives false, "12a"
    /// gives true, and an empty string gives false.
    /// </summary>
    private static readonly Regex _patNotContainsNumeric = RegexPatterns.NotContainsNumeric();
    /// <summary>
    /// 「数値、-（ハイフン）、.（ドット）」以外の文字を含んでいるかどうかを判定する
    /// </summary>
    public static bool NotContainsNumeric(this string input) => _patNotContainsNumeric.IsMatch(input);

    /// <summary>
    /// Tracing "-.5" through the first alternative: '-' fills the leading group, [0-9]* is empty,
    /// [.]* takes '.', and [0-9]+ takes '5'. "123" matches the second alternative.
    /// </summary>
    private static readonly Regex _patTelephone = RegexPatterns.Telephone();
    /// <summary>
    /// 「-123」「.5」「-.5」「12.34」「123」のような数値表記に当てはまるか否か
    /// </summary>
    public static bool IsTelephoneNumber(this string strVal) {
        return _patTelephone.IsMatch(strVal);
    }

    private static readonly Regex RegexAlphabetOnly = RegexPatterns.AlphabetOnly();
    /// <summary>
    /// Only ASCII letters survive, so "ab-1C" becomes "abC" and accented letters are dropped.
    /// </summary>
    public static string RemoveOtherThanAlphabet(this string text) => RegexAlphabetOnly.Replace(text, "");

    private static readonly Regex RegexAlphabetAndNumbersOnly = RegexPatterns.AlphabetAndNumbersOnly();
    /// <summary>
    /// "ab-1C" becomes "ab1C".
    /// </summary>
    public static string RemoveOtherThanAlphabetAndNumbers(this string text) => RegexAlphabetAndNumbersOnly.Replace(text, "");

}



internal static partial class RegexPatterns {

    public static Regex Version4NotSupportV() => new Regex("[0-9]*[.][0-9]*[.][0-9]*");


    public static Regex NotContainsNumeric() => new Regex(@"[^0-9.-]");

    public static Regex DashedNumber() => new Regex("[0-9]*[-][0-9]*[-][0-9]*");

    public static Regex Telephone() => new Regex(@"(^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$)|(^([-]|[0-9])[0-9]*$)", RegexOptions.None);

    public static Regex AlphabetOnly() => new Regex(@"[^a-zA-Z]");

    public static Regex AlphabetAndNumbersOnly() => new Regex(@"[^a-zA-Z0-9]");
}
