/*
 * Extracts the last path segment of a URL and drops any query string after it.
 */
using System;
using System.Linq;

namespace welmeVo.Utils.Extensions
{
    public static class StringExtentions
    {
        public static string GetFileNameFromUrl(this string url)
        {
            var result = url.Split('/').Last();
            // Example: "a/b/v.mp4?x=1" splits to "v.mp4?x=1" and is cut at '?' to "v.mp4".
            return result.Substring(0, result.IndexOf('?') < 0 ? result.Length : result.IndexOf('?'));
        }
    }
}
