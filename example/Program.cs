/*
 * Runs one Cerberus call from the command line and prints its XML answer on standard output. An
 * optional "--hwid HWID" pair comes first and goes to the Cerberus constructor, then the job name,
 * then that job's own arguments. An unknown or missing job prints the usage on standard error and
 * returns 1; a listed job that completes returns 0.
 */
using System;
using System.IO;
using BraveRio.Net;

namespace Example
{
    /// <summary>
    /// Hace lo que hace el servicio: trabaja en su propia carpeta, crea Cerberus y devuelve el XML de cada llamada
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string fakeHWID = "false";
            int next = 0;
            // Needs at least two arguments so args[1] exists: "--hwid HW-1 getHWID" gives fakeHWID
            // "HW-1", next 2 and job "getHWID".
            if (args.Length > 1 && args[0] == "--hwid")
            {
                fakeHWID = args[1];
                next = 2;
            }
            string job = args.Length > next ? args[next] : "";
            // Read before the current directory moves, so a relative request path still resolves
            // against the caller's folder.
            string request = job == "checkSim" ? File.ReadAllText(args[next + 1]) : null;

            // Cerberus is built only after this, so the relative paths it uses resolve in the
            // executable's folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Cerberus cerberus = new Cerberus(fakeHWID);

            switch (job)
            {
                case "getHWID":
                    Console.WriteLine(cerberus.getHWID());
                    break;
                case "getSerialNumber":
                    Console.WriteLine(cerberus.getSerialNumber());
                    break;
                case "checkSim":
                    Console.WriteLine(cerberus.checkSim(request));
                    break;
                case "readFromCache":
                    Console.WriteLine(cerberus.readFromCache());
                    break;
                case "cambioFecha":
                    // Date and time arrive as two separate arguments, for example "2026-12-13"
                    // "10:20:30".
                    cerberus.cambioFecha(args[next + 1], args[next + 2]);
                    break;
                default:
                    Console.Error.WriteLine("Uso: Example [--hwid HWID] getHWID | getSerialNumber | checkSim request.xml | readFromCache | cambioFecha yyyy-MM-dd HH:mm:ss");
                    return 1;
            }
            return 0;
        }
    }
}
