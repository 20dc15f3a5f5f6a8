using System;
using System.IO;
using Xunit;

// Los tests cambian la carpeta actual: se ejecutan de uno en uno
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraveRio.Net.Tests
{
    /// <summary>
    /// Carpeta de trabajo nueva con Data y Application, como la del servicio; es la carpeta actual hasta Dispose
    /// </summary>
    public sealed class WorkFolder : IDisposable
    {
        public static readonly string Program = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string previous = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public WorkFolder()
        {
            foreach (string name in new[] { "Data", "Application" })
            {
                Directory.CreateDirectory(Path.Combine(folder, name));
                foreach (string file in Directory.GetFiles(Path.Combine(Program, name)))
                {
                    File.Copy(file, Path.Combine(folder, name, Path.GetFileName(file)));
                }
            }
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
        }
    }
}
