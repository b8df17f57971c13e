/*
 * The library's example: reads the embedded settings, or the settings file given as the only
 * argument, prints the game and each variant's entry counts, and opens each File's FwdRes.
 */
using System;
using System.IO;
using System.Text;
using CysaLix.Installer;

namespace CysaLix.Installer.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Without this, Mono under a non-UTF-8 locale prints the Arabic messages as question marks.
            Console.OutputEncoding = new UTF8Encoding(false);
            try
            {
                GameConfig g = args.Length > 0
                    ? GameConfig.Parse(File.ReadAllText(args[0], Encoding.UTF8))
                    : GameConfig.Load();
                Console.WriteLine("Id: {0}, Name: {1}, Version: {2}", g.Id, g.Name, g.Version);
                foreach (Variant v in g.Variants)
                {
                    Console.WriteLine("Variant {0}: {1} File, {2} Add, {3} Region, {4} Inplace, {5} Append, {6} Marker",
                        v.Name, v.Files.Count, v.Adds.Count, v.Regions.Count, v.Inplace.Count,
                        v.Appends.Count, v.Markers.Count);
                    foreach (TargetFile f in v.Files)
                        using (Stream s = GameConfig.OpenResource(f.FwdRes))
                            Console.WriteLine("  {0}: {1} bytes", f.RelPath, s.Length);
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
