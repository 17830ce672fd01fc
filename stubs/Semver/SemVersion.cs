// Replacement for Semver's SemVersion (the served Semver 3.0.0 lacks TryParse(string, out SemVersion, bool)):
// major.minor.patch[-prerelease][+build]; without strict, minor and patch may be left out (1.4 = 1.4.0).
using System;
using System.Text.RegularExpressions;

namespace Semver
{
    /// <summary>
    /// Unlike the library's SemVersion, this stub has no ordering: there is no CompareTo and no
    /// &lt; or &gt; operators, so versions can only be tested for equality here.
    /// </summary>
    public sealed class SemVersion : IEquatable<SemVersion>
    {
        static readonly Regex Pattern = new Regex(@"^\s*v?(\d+)(?:\.(\d+))?(?:\.(\d+))?(?:-([0-9A-Za-z\-\.]+))?(?:\+([0-9A-Za-z\-\.]+))?\s*$");

        public int Major { get; }
        public int Minor { get; }
        public int Patch { get; }
        public string Prerelease { get; }
        public string Build { get; }

        public SemVersion(int major, int minor = 0, int patch = 0, string prerelease = "", string build = "")
        {
            Major = major; Minor = minor; Patch = patch; Prerelease = prerelease ?? ""; Build = build ?? "";
        }

        /// <summary>False for null or malformed text; strict also needs minor and patch and no leading "v".</summary>
        public static bool TryParse(string version, out SemVersion semver, bool strict = false)
        {
            semver = null;
            if (version == null) return false;
            var m = Pattern.Match(version);
            if (!m.Success || strict && (!m.Groups[2].Success || !m.Groups[3].Success || version.TrimStart().StartsWith("v"))) return false;
            if (!int.TryParse(m.Groups[1].Value, out int major)) return false;
            int minor = 0, patch = 0;
            if (m.Groups[2].Success && !int.TryParse(m.Groups[2].Value, out minor)) return false;
            if (m.Groups[3].Success && !int.TryParse(m.Groups[3].Value, out patch)) return false;
            semver = new SemVersion(major, minor, patch, m.Groups[4].Value, m.Groups[5].Value);
            return true;
        }

        public bool Equals(SemVersion other) => !(other is null) && Major == other.Major && Minor == other.Minor && Patch == other.Patch
            && Prerelease == other.Prerelease && Build == other.Build;
        public override bool Equals(object obj) => Equals(obj as SemVersion);
        public override int GetHashCode() => HashCode.Combine(Major, Minor, Patch, Prerelease, Build);
        public static bool operator ==(SemVersion a, SemVersion b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(SemVersion a, SemVersion b) => !(a == b);

        public override string ToString() => $"{Major}.{Minor}.{Patch}" + (Prerelease.Length > 0 ? "-" + Prerelease : "") + (Build.Length > 0 ? "+" + Build : "");
    }
}
