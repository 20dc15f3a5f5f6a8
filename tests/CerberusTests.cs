using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BraveRio.Net.Tests
{
    public class CerberusTests
    {
        /// <summary>
        /// SOFTWARE_TYPE 2 ends up stored as softwareType in CloudServicesCache.
        /// </summary>
        private const string simRequest = "<CHECK_SIM><SOFTWARE_TYPE>2</SOFTWARE_TYPE><SOFTWARE_VERSION>3.1</SOFTWARE_VERSION>" +
            "<INTERNAL_VERSION>3.1.7</INTERNAL_VERSION></CHECK_SIM>";
        /// <summary>
        /// Adds BRANCH and a DOWNLOADED_VERSION list, which drive the update fields and batch file
        /// checked in the launcher test.
        /// </summary>
        private const string launcherRequest = "<CHECK_SIM><SOFTWARE_TYPE>1</SOFTWARE_TYPE><SOFTWARE_VERSION>3.1</SOFTWARE_VERSION>" +
            "<INTERNAL_VERSION>3.1.7</INTERNAL_VERSION><BRANCH>stable</BRANCH><DOWNLOADED_VERSION><DOWNLOADED_ELEMENT>sim-3.1</DOWNLOADED_ELEMENT>" +
            "<DOWNLOADED_ELEMENT>ext-2.0</DOWNLOADED_ELEMENT></DOWNLOADED_VERSION></CHECK_SIM>";

        private static string element(string xml, string name)
        {
            // Matches by name without namespace, and First throws when the element is missing,
            // which fails the test.
            return XDocument.Parse(xml).Descendants(name).First().Value;
        }

        /// <summary>
        /// Llama a Cerberus con el stand-in del servidor de licencias escuchando en el endPoint de sfm.xml
        /// </summary>
        private static string withServer(Func<string> call)
        {
            // Started before the call and stopped in finally, so the listener is closed even when
            // the call throws and the next test finds the port free.
            LicenceServer.Server server = new LicenceServer.Server(new sfmConfig().getConfig("endPoint"));
            server.Start();
            try
            {
                return call();
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void getHWID_gives_UNKNOWN_until_the_cache_names_the_box_and_1_without_hwid()
        {
            using (new WorkFolder())
            {
                // With no cache yet, the answer is HWID "UNKNOWN" with code 0, while an empty fake
                // hwid gives code 1.
                string answer = new Cerberus().getHWID();
                Assert.Equal("UNKNOWN", element(answer, "HWID"));
                Assert.Equal("0", element(answer, "RETURN_CODE"));
                Assert.Equal("1", element(new Cerberus("").getHWID(), "RETURN_CODE"));

                LocalCache cache = new LocalCache();
                // Once hwidSFM is saved, getHWID returns it instead of "UNKNOWN".
                cache.insertElement("hwidSFM", "SFM-42");
                cache.save();
                Assert.Equal("SFM-42", element(new Cerberus().getHWID(), "HWID"));
            }
        }

        [Fact]
        public void getSerialNumber_asks_the_server_unless_the_cache_has_it()
        {
            using (new WorkFolder())
            {
                Assert.Equal("-1", element(new Cerberus("").getSerialNumber(), "RETURN_CODE"));
                Assert.Equal("8", element(new Cerberus("HW-1").getSerialNumber(), "RETURN_CODE"));

                string answer = withServer(() => new Cerberus("HW-1").getSerialNumber());
                Assert.Equal("0", element(answer, "RETURN_CODE"));
                Assert.Equal("", element(answer, "SERIAL_NUMBER"));
                Assert.Equal("HW-1", element(answer, "HWID"));

                LocalCache cache = new LocalCache();
                cache.insertElement("serialNumber", "SN-7");
                cache.save();
                // No server runs here, so "SN-7" can only come from the cache.
                Assert.Equal("SN-7", element(new Cerberus("HW-1").getSerialNumber(), "SERIAL_NUMBER"));
            }
        }

        [Fact]
        public void checkSim_for_the_simulator_answers_the_refusal_and_writes_both_caches()
        {
            using (new WorkFolder())
            {
                string answer = withServer(() => new Cerberus("HW-1").checkSim(simRequest));

                Assert.Equal("false", element(answer, "ACTIVE"));
                Assert.Equal("1", element(answer, "RETURN_CODE"));
                Assert.Equal("Licencia denegada por el servidor", element(answer, "RETURN_MESSAGE"));
                Assert.Equal("HW-1", new LocalCache().selectElements("hwidSFM"));
                Assert.NotEqual("false", new LocalCache().selectElements("lastCheck"));
                Assert.Equal("2", new CloudServicesCache().selectElements("softwareType"));
            }
        }

        [Fact]
        public void checkSim_for_the_launcher_answers_the_update_fields_and_sets_the_truck_batch()
        {
            using (new WorkFolder())
            {
                // The refusal gives SVN_SIM_REVISION 0, and FinalBatch.bat is left with the same
                // contents as FinalBatchTruck.bat.
                string answer = withServer(() => new Cerberus("HW-1").checkSim(launcherRequest));

                Assert.Equal("false", element(answer, "ACTIVE"));
                Assert.Equal("1", element(answer, "RETURN_CODE"));
                Assert.Equal("0", element(answer, "SVN_SIM_REVISION"));
                Assert.Equal(File.ReadAllText(@"Application/FinalBatchTruck.bat"), File.ReadAllText(@"Application/FinalBatch.bat"));
            }
        }

        [Fact]
        public void checkSim_without_the_xsl_gives_31()
        {
            using (new WorkFolder())
            {
                // Without the XSLT template the check cannot build its request and answers 31.
                File.Delete("Data/checkSimNET4.xsl");
                Assert.Equal("31", element(new Cerberus().checkSim(simRequest), "RETURN_CODE"));
            }
        }

        [Fact]
        public void without_the_server_the_check_answers_from_the_local_licence()
        {
            using (new WorkFolder())
            {
                // With no server and no earlier check the answer is 18, from checkSim and
                // readFromCache alike. After one refused check with the server running, the next
                // check without it gives 8.
                Assert.Equal("18", element(new Cerberus().checkSim(simRequest), "RETURN_CODE"));
                Assert.Equal("18", element(new Cerberus().readFromCache(), "RETURN_CODE"));

                withServer(() => new Cerberus().checkSim(simRequest));
                string answer = new Cerberus().checkSim(simRequest);
                Assert.Equal("8", element(answer, "RETURN_CODE"));
                Assert.Equal("false", element(answer, "ACTIVE"));
            }
        }

        [Fact]
        public void cambioFecha_sets_the_date_syncs_the_time_and_sets_the_time_zone()
        {
            using (new WorkFolder())
            {
                foreach (string program in new[] { "cmd.exe", "tzutil.exe" })
                {
                    File.WriteAllText(program, "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> asked.txt\n");
                }
                Process.Start("chmod", "+x cmd.exe tzutil.exe").WaitForExit();
                File.Copy(Path.Combine(WorkFolder.Program, "w32tm.exe"), "w32tm.exe");

                StringWriter log = new StringWriter();
                TextWriter standardError = Console.Error;
                // Captures the log lines the call writes on standard error; restored in finally so
                // later tests still write to the real one.
                Console.SetError(log);
                try
                {
                    new Cerberus().cambioFecha("2026-12-13", "10:20:30");
                }
                finally
                {
                    Console.SetError(standardError);
                }

                // Date 2026-12-13 is passed as "date 13-12-2026" (day-month-year); the time
                // 10:20:30 never reaches cmd.exe.
                Assert.Equal(new[] { "cmd.exe /C date 13-12-2026", "tzutil.exe /s Romance Standard Time" }, File.ReadAllLines("asked.txt"));
                Assert.Contains("Respuesta servicio w32tm >> w32tm.exe /config /manualpeerlist:hora.roa.es,0x1 /syncfromflags:MANUAL /reliable:yes /update", log.ToString());
                Assert.Contains("Respuesta 2 servicio w32tm >> w32tm.exe /resync /rediscover", log.ToString());
                // Fails if any step logged an error, such as w32tm not answering.
                Assert.DoesNotContain("Error", log.ToString());
            }
        }
    }
}
