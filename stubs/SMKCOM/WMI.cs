// Stand-in for WMI of the maker's SMKCOM library, which reads the Windows hardware inventory (a device): here the
// values come from what the framework tells of this machine, and UNKNOWN where it tells nothing.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SMKCOM
{
    public class WMI
    {
        public string hwid, GFX, CPU, SSD, BiosSN, OSSN, CPU_Manufacturer, CPU_Model, OSUser, OSVersion, OSBootTime, cpuIP, hwidSFM;
        public string hwidHASH, GFXHASH, CPUHASH, SSDHASH, BiosSNHASH, OSSNHASH, CPU_ManufacturerHASH, CPU_ModelHASH, OSVersionHASH, OSBootTimeHASH, hwidSFMHASH;

        public WMI()
        {
            Load();
        }

        /// <summary>
        /// Lee los datos de la máquina
        /// </summary>
        public void Load()
        {
            DriveInfo disk = new DriveInfo(Path.GetPathRoot(Environment.CurrentDirectory));

            GFX = "UNKNOWN";
            CPU = Environment.ProcessorCount + " CPU";
            SSD = disk.Name + " " + disk.TotalSize;
            BiosSN = Environment.MachineName;
            OSSN = "UNKNOWN";
            CPU_Manufacturer = "UNKNOWN";
            CPU_Model = Environment.Is64BitOperatingSystem ? "64 bit" : "32 bit";
            OSUser = Environment.UserName;
            OSVersion = Environment.OSVersion.VersionString;
            OSBootTime = DateTime.Now.AddMilliseconds(-(Environment.TickCount & int.MaxValue)).ToString("yyyy-MM-dd HH:mm:ss");
            cpuIP = localIP();
            hwidSFM = "UNKNOWN";
            hwid = UTIL.sha256(GFX + CPU + SSD + BiosSN + OSSN + CPU_Manufacturer + CPU_Model);

            hwidHASH = UTIL.sha256(hwid);
            GFXHASH = UTIL.sha256(GFX);
            CPUHASH = UTIL.sha256(CPU);
            SSDHASH = UTIL.sha256(SSD);
            BiosSNHASH = UTIL.sha256(BiosSN);
            OSSNHASH = UTIL.sha256(OSSN);
            CPU_ManufacturerHASH = UTIL.sha256(CPU_Manufacturer);
            CPU_ModelHASH = UTIL.sha256(CPU_Model);
            OSVersionHASH = UTIL.sha256(OSVersion);
            OSBootTimeHASH = UTIL.sha256(OSBootTime);
            hwidSFMHASH = UTIL.sha256(hwidSFM);
        }

        private static string localIP()
        {
            foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (network.OperationalStatus != OperationalStatus.Up || network.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation address in network.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address.Address.ToString();
                    }
                }
            }
            return "UNKNOWN";
        }
    }
}
