using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Models.Contracts;

namespace DbEltavan;

public static class ContractResolver
{
	public static JsonSerializerOptions CreateOptions(
		string discriminatorPropertyName = "type",
		IEnumerable<Assembly>? scanAssemblies = null,
		IEnumerable<Type>? alsoMapTheseBases = null)
	{
		// Which base types we want polymorphism on
		var basesToMap = new HashSet<Type> { typeof(ContractBase) };

		if (alsoMapTheseBases is not null)
			foreach (var t in alsoMapTheseBases)
				basesToMap.Add(t);

		// Auto-discover derived types only if caller didn’t pass scanAssemblies
		var assembliesForScan = scanAssemblies?.ToArray() ?? AppDomain.CurrentDomain.GetAssemblies();
		// GetTypes throws ReflectionTypeLoadException for an assembly with unloadable types; the
		// types that did load are still scanned.
		var derived = assembliesForScan
			.SelectMany(a =>
			{
				try { return a.GetTypes(); }
				catch (ReflectionTypeLoadException ex) { return ex.Types.OfType<Type>().ToArray(); }
			})
			.Where(t => !t.IsAbstract && typeof(ContractBase).IsAssignableFrom(t))
			.Select(t => (Type: t, Disc: t.GetCustomAttribute<DiscriminatorAttribute>()?.Value ?? t.Name))
			.ToArray();

		// Validate duplicate discriminators
		var dupGroup = derived.GroupBy(x => x.Disc, StringComparer.Ordinal)
							  .FirstOrDefault(g => g.Count() > 1);

		if (dupGroup is not null)
		{
			// Fails at startup rather than letting two types share a tag that could not be told
			// apart on read.
			throw new InvalidOperationException(
				$"Duplicate discriminator '{dupGroup.Key}' on: " +
				string.Join(", ", dupGroup.Select(x => x.Type.Name)));
		}

		// One modifier: apply to any polymorphic base we care about
		var resolver = new DefaultJsonTypeInfoResolver();

		resolver.Modifiers.Add(info =>
		{
			// Only the exact base types opt in; derived types themselves get no polymorphism
			// options.
			if (!basesToMap.Contains(info.Type))
				return;

			var poly = new JsonPolymorphismOptions
			{
				TypeDiscriminatorPropertyName = discriminatorPropertyName,
				UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization
			};

			foreach (var (t, disc) in derived)
			{
				// Each mapped base lists only the concrete types assignable to it, so extra bases
				// get their own subset of the shared tags.
				if (info.Type.IsAssignableFrom(t))
					poly.DerivedTypes.Add(new JsonDerivedType(t, disc));
			}

			info.PolymorphismOptions = poly;
		});

		return new JsonSerializerOptions
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			TypeInfoResolver = resolver
		};
	}
}
