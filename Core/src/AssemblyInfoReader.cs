/*
 * Reads version, identity and attribute metadata from one assembly. Because the constructor is
 * private, instances come from the factory methods. Every property queries reflection again on
 * each access and caches nothing. String attribute values pass through GetAttributeValue, which
 * turns a missing attribute or a blank value into null, so the fallback chain in DisplayVersion
 * can skip it.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Core;

/// <summary>
/// アセンブリのメタ情報を取る（Version/Company/Description 相当）
/// </summary>
public sealed class AssemblyInfoReader {

    /// <summary>
    /// Set once in the constructor and never null, so members read it without checks.
    /// </summary>
    public Assembly Assembly { get; }

    private AssemblyInfoReader(Assembly assembly) {
        // For(null) throws here, so passing null fails at construction rather than on a later
        // property read.
        Assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
    }

    // ===== ファクトリ =====
    /// <summary>
    /// executing アセンブリ（このライブラリ/アプリ）を対象にします。
    /// </summary>
    public static AssemblyInfoReader ForExecutingAssembly()
        => new AssemblyInfoReader(Assembly.GetExecutingAssembly());

    /// <summary>
    /// EntryAssembly（ホストの実行エントリ）を対象にします。コンソール/サービスで便利。
    /// </summary>
    public static AssemblyInfoReader ForEntryAssembly()
    {
        var asm = Assembly.GetEntryAssembly();
        // GetEntryAssembly can return null, and then this factory returns null instead of
        // throwing, so callers must check the result.
        return asm is null ? null : new AssemblyInfoReader(asm);
    }

    /// <summary>
    /// 任意のアセンブリを対象にします。
    /// </summary>
    public static AssemblyInfoReader For(Assembly assembly) => new AssemblyInfoReader(assembly);

    // ===== 基本プロパティ =====
    public Version AssemblyVersion => Assembly.GetName().Version;

    /// <summary>
    /// Null when the attribute is absent or its value is whitespace.
    /// </summary>
    public string FileVersion =>
        GetAttributeValue<AssemblyFileVersionAttribute>(a => a.Version);

    public string InformationalVersion =>
        GetAttributeValue<AssemblyInformationalVersionAttribute>(a => a.InformationalVersion);

    /// <summary>
    /// 優先度: InformationalVersion → FileVersion → AssemblyVersion
    /// </summary>
    public string DisplayVersion => FirstNonEmpty(InformationalVersion, FileVersion, AssemblyVersion?.ToString());

    public string Title =>
        GetAttributeValue<AssemblyTitleAttribute>(a => a.Title);

    public string Description =>
        GetAttributeValue<AssemblyDescriptionAttribute>(a => a.Description);

    public string Company =>
        GetAttributeValue<AssemblyCompanyAttribute>(a => a.Company);

    public string Product =>
        GetAttributeValue<AssemblyProductAttribute>(a => a.Product);

    public string Copyright =>
        GetAttributeValue<AssemblyCopyrightAttribute>(a => a.Copyright);

    public string Trademark =>
        GetAttributeValue<AssemblyTrademarkAttribute>(a => a.Trademark);

    /// <summary>
    /// [AssemblyMetadata] を全列挙した読み取り専用辞書相当の配列
    /// </summary>
    public (string Key, string Value)[] Metadata =>
        Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Select(m => (m.Key, m.Value))
                .ToArray();

    /// <summary>
    /// 例: ".NETCoreApp,Version=v8.0"
    /// </summary>
    public string TargetFramework =>
        GetAttributeValue<System.Runtime.Versioning.TargetFrameworkAttribute>(a => a.FrameworkName);

    /// <summary>
    /// 例: "net8.0-windows" や "net8.0-android" に対し PlatformName（windows/android 等）を返す場合があります。
    /// SDK/拡張により付与されるため、無い場合は null。
    /// </summary>
    public string TargetPlatform =>
        GetAttributeValue<System.Runtime.Versioning.TargetPlatformAttribute>(a => a.PlatformName);

    /// <summary>
    /// simpleName（AssemblyName.Name）
    /// </summary>
    public string SimpleName => Assembly.GetName().Name;

    /// <summary>
    /// 物理ファイルパス（取得できない場合は null）
    /// </summary>
    public string Location => Safe(() => Assembly.Location);

    /// <summary>
    /// コードベース URI（シャドウコピー等の影響を受けることがあります）
    /// </summary>
    public string CodeBase => Safe(() => Assembly.GetName().CodeBase);

    // ===== 汎用の属性取得 =====
    public TAttribute GetAttribute<TAttribute>() where TAttribute : Attribute
        => Assembly.GetCustomAttribute<TAttribute>();

    /// <summary>
    /// Returns an empty array, not null, when the assembly has no such attribute.
    /// </summary>
    public TAttribute[] GetAttributes<TAttribute>() where TAttribute : Attribute
        => Assembly.GetCustomAttributes<TAttribute>().ToArray();

    /// <summary>
    /// 指定属性から selector でプロパティ相当の文字列を素早く取りたいとき用の安全ヘルパー。
    /// </summary>
    public string GetAttributeValue<TAttribute>(Func<TAttribute, string> selector)
        where TAttribute : Attribute
    {
        // Checked before the lookup so a null selector fails even when the attribute is missing.
        if (selector is null) throw new ArgumentNullException(nameof(selector));
        var attr = Assembly.GetCustomAttribute<TAttribute>();
        // The selector runs only when the attribute exists, so it never receives null.
        var v = attr is null ? null : selector(attr);
        // Whitespace-only values are normalized to null, e.g. " " becomes null, so FirstNonEmpty
        // treats them the same as a missing attribute.
        return string.IsNullOrWhiteSpace(v) ? null : v;
    }

    // ===== ユーティリティ =====
    private static string FirstNonEmpty(params string[] values)
    {
        foreach (var v in values)
            if (!string.IsNullOrWhiteSpace(v)) return v;
        // Reached when every argument is blank or there are none, so DisplayVersion can still be
        // null.
        return null;
    }

    private static string Safe(Func<string> f)
    {
        // Any exception from the getter becomes null, so Location and CodeBase never throw to the
        // caller.
        try { return f(); } catch { return null; }
    }
}
