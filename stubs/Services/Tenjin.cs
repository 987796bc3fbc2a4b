// Plain stand-in for the Tenjin attribution SDK, which is not rebuilt: a connect is only recorded.
using System.Collections.Generic;

namespace Attribution
{
    public static class Tenjin
    {
        /// <summary>The api key of every Connect call, in order.</summary>
        public static readonly List<string> connections = new List<string>();

        public static void Connect(string apiKey)
        {
            connections.Add(apiKey);
        }
    }
}
