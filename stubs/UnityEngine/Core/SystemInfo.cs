// Stand-in for the engine's device info (UnityEngine.SystemInfo).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>A stable id of this machine and user: the SHA-1 of both names, in hex.</summary>
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)))
                .ToLowerInvariant();
    }
}
