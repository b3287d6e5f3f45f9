// Stand-in for Verifone's VIM SDK (Verifone.Vim.*), written from OBRANIA's calls; not Verifone's code.
// The VIM's plain log of requests and results.
using System;
using System.IO;

namespace Verifone.Vim.Api.Services
{
    /// <summary>Appends one timestamped line a request, result or device request to vim.log in the configured log location.</summary>
    internal class VimLog
    {
        private readonly string path;
        private readonly string level;

        internal VimLog(string logLocation, string level)
        {
            Directory.CreateDirectory(logLocation);
            path = Path.Combine(logLocation, "vim.log");
            this.level = level;
        }

        internal void Write(string line)
        {
            lock (this)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + level + " " + line + Environment.NewLine);
            }
        }
    }
}
