// Working replacement of the platform framework (stubs/, see README): string helpers.
namespace Welririx.Core
{
    public static class StringExtensions
    {
        /// <summary>True for null, empty or blank text.</summary>
        public static bool IsNullOrWhitespace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}

namespace Welririx.Core
{
    /// <summary>A collection of business components.</summary>
    public interface IComponentCollection : System.Collections.IEnumerable
    {
        int Count { get; }
    }
}
