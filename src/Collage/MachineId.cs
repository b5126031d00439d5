using System;
using System.Net;
using System.Text;
using Microsoft.Win32;

namespace Collage
{
    /// <summary>
    /// Identifies this computer to the licence check: the MD5 hex of Windows' machine GUID, or of
    /// the computer name where that can't be read.
    /// </summary>
    public static class MachineId
    {
        public static string GetId()
        {
            string id = null;
            try
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    id = key == null ? null : key.GetValue("MachineGuid") as string;
                }
            }
            catch (Exception ex)
            {
                GeometryHelper.Log("No machine GUID: " + ex.Message);
            }
            return GeometryHelper.ToHexString(GeometryHelper.ComputeHash(Encoding.UTF8.GetBytes(id ?? Environment.MachineName)));
        }
    }

    /// <summary>
    /// A WebClient whose requests give up after Timeout milliseconds.
    /// </summary>
    public class TimeoutWebClient : WebClient
    {
        public int Timeout = 15000;

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = this.Timeout;
            return request;
        }
    }
}
