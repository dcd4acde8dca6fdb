// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Common
{
    /// <summary>"domain:path" with the domain defaulting to "game"; compared case-insensitively on the path as the host does with lower case codes.</summary>
    [Newtonsoft.Json.JsonConverter(typeof(JsonReader)), ProtoBuf.ProtoContract]
    public class AssetLocation : IEquatable<AssetLocation>, IComparable<AssetLocation>
    {
        /// <summary>Reads a code written as a "domain:path" string (or as an object with Domain and Path); writing is left as it is.</summary>
        class JsonReader : Newtonsoft.Json.JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type objectType) => objectType == typeof(AssetLocation);
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer) => throw new NotSupportedException();
            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                var token = Newtonsoft.Json.Linq.JToken.Load(reader);
                if (token.Type == Newtonsoft.Json.Linq.JTokenType.Null) return null;
                if (token.Type == Newtonsoft.Json.Linq.JTokenType.String) return new AssetLocation((string)token);
                var o = (Newtonsoft.Json.Linq.JObject)token;
                var domain = o.GetValue("Domain", StringComparison.OrdinalIgnoreCase);
                var path = o.GetValue("Path", StringComparison.OrdinalIgnoreCase);
                return new AssetLocation { Domain = (string)domain, Path = (string)path };
            }
        }

        public const char LocationSeparator = ':';
        [ProtoBuf.ProtoMember(1)] public string Domain;
        [ProtoBuf.ProtoMember(2)] public string Path;

        public AssetLocation() { }

        public AssetLocation(string domainAndPath)
        {
            int i = domainAndPath?.IndexOf(':') ?? -1;
            if (i >= 0) { Domain = domainAndPath.Substring(0, i).ToLowerInvariant(); Path = domainAndPath.Substring(i + 1); }
            else { Domain = "game"; Path = domainAndPath; }
        }

        public AssetLocation(string domain, string path) { Domain = (domain ?? "game").ToLowerInvariant(); Path = path; }

        /// <summary>The location, or null for a null or empty text.</summary>
        public static AssetLocation CreateOrNull(string domainAndPath) => string.IsNullOrEmpty(domainAndPath) ? null : new AssetLocation(domainAndPath);
        public static AssetLocation Create(string domainAndPath, string defaultDomain = "game")
            => domainAndPath != null && domainAndPath.Contains(':') ? new AssetLocation(domainAndPath) : new AssetLocation(defaultDomain, domainAndPath);

        public string FirstCodePart() => Path?.Split('-')[0];
        public string SecondCodePart() { var parts = Path?.Split('-'); return parts == null || parts.Length < 2 ? null : parts[1]; }
        public string FirstPathPart(int posFromLeft = 0) => Path?.Split('/')[posFromLeft];
        /// <summary>The last segment of the path (after the last '/').</summary>
        public string GetName() => Path?.Substring(Path.LastIndexOf('/') + 1);
        public string EndVariant() => Path?.Substring(Path.LastIndexOf('-') + 1);
        public bool IsWildCard => Path != null && (Path.Contains('*') || Path.StartsWith("@"));
        public bool Valid => !string.IsNullOrEmpty(Path);
        /// <summary>The path alone in the "game" domain, else "domain:path".</summary>
        public string ToShortString() => Domain == "game" ? Path : ToString();
        public string ShortDomain() => Domain == "game" ? "" : Domain;
        public bool BeginsWith(string domain, string partialPath) => Domain == domain && Path.StartsWith(partialPath);
        public bool PathStartsWith(string partialPath) => Path.StartsWith(partialPath);

        public AssetLocation Clone() => new AssetLocation(Domain, Path);
        public AssetLocation CopyWithPath(string path) => new AssetLocation(Domain, path);
        public AssetLocation CopyWithPathPrefixAndAppendixOnce(string prefix, string appendix) => Clone().WithPathPrefixOnce(prefix).WithPathAppendixOnce(appendix);
        public AssetLocation WithPathPrefix(string prefix) { Path = prefix + Path; return this; }
        public AssetLocation WithPathPrefixOnce(string prefix) { if (!Path.StartsWith(prefix)) Path = prefix + Path; return this; }
        public AssetLocation WithPathAppendix(string appendix) { Path += appendix; return this; }
        public AssetLocation WithPathAppendixOnce(string appendix) { if (!Path.EndsWith(appendix)) Path += appendix; return this; }
        public AssetLocation WithPath(string path) { Path = path; return this; }

        /// <summary>Whether the other location matches this one, which may hold wildcards.</summary>
        public bool Match(AssetLocation other) => WildCardMatch(other);

        public bool WildCardMatch(AssetLocation other)
        {
            if (!IsWildCard) return Equals(other);
            if (other == null || Domain != other.Domain) return false;
            // A path starting with "@" counts as a wildcard but is matched here as literal text
            // with only '*' widened, whereas the host reads the text after "@" as a regular
            // expression.
            var pattern = "^" + System.Text.RegularExpressions.Regex.Escape(Path).Replace("\\*", ".*") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(other.Path, pattern);
        }

        public bool Equals(AssetLocation other) => other is not null && Domain == other.Domain && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is AssetLocation a && Equals(a);
        public override int GetHashCode() => (Domain + ":" + Path?.ToLowerInvariant()).GetHashCode();
        public int CompareTo(AssetLocation other) => string.Compare(ToString(), other?.ToString(), StringComparison.Ordinal);
        public static bool operator ==(AssetLocation a, AssetLocation b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(AssetLocation a, AssetLocation b) => !(a == b);
        public static implicit operator string(AssetLocation loc) => loc?.ToString();
        public static explicit operator AssetLocation(string code) => code == null ? null : new AssetLocation(code);
        public override string ToString() => Domain + ":" + Path;
    }
}
