/*
 * Reads the installer's embedded settings as UTF-8 text and turns them into a GameConfig. The
 * GameConfig holds game-wide search data and a list of Variant records. Parse walks the text line
 * by line as key=value pairs. Game-wide keys fill GameConfig fields. Entry keys such as File, Add,
 * Region, Inplace, Append, ModsXml and Bannerlord go to the current variant, which is the last one
 * opened by a Variant line or an unnamed one created on first need. OldAr lines must follow the
 * File lines they refer to, because they only search files already parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CysaLix.Installer
{
    /// <summary>
    /// One whole-file replacement, built from a File line of six or seven pipe fields: path,
    /// original MD5 and size, ArMd5 and ArSize, FwdRes, and an optional RevRes that stays null when
    /// absent or empty.
    /// </summary>
    public class TargetFile
    {
        public string RelPath, OrigMd5;
        public long OrigSize;
        public string ArMd5;
        public long ArSize;
        public string FwdRes, RevRes;
        /// <summary>
        /// Filled together by OldAr lines, so index i of OldArMd5 pairs with index i of OldArSize.
        /// </summary>
        public List<string> OldArMd5 = new List<string>();
        public List<long> OldArSize = new List<long>();
    }

    /// <summary>
    /// Built from an Add line: path, MD5, size, resource name, and an optional fifth field where
    /// only the exact text 1 sets Shared; anything else, or no field, leaves it false.
    /// </summary>
    public class AddFile
    {
        public string RelPath, Md5, Res;
        public long Size;
        public bool Shared;
    }

    /// <summary>
    /// Shared by Region and Inplace lines; only the key decides which variant list receives the
    /// entry.
    /// </summary>
    public class RegionEntry
    {
        public string RelPath, OrigMd5, ArMd5, Res;
        public long FileSize, Offset;
        public int Length;
        /// <summary>
        /// Filled from an optional eighth pipe field of comma-separated values with blanks dropped,
        /// so "a, ,b" gives a and b.
        /// </summary>
        public List<string> OldArMd5 = new List<string>();
    }

    /// <summary>
    /// Built from an Append line of nine or ten pipe fields; FatRevRes is null when the tenth field
    /// is absent or empty.
    /// </summary>
    public class AppendEntry
    {
        public string RelDat, RelFat;
        public string OrigFatMd5, ArFatMd5, BlobMd5, BlobRes, FatFwdRes, FatRevRes;
        public long OrigDatSize, BlobSize;
    }

    public class Variant
    {
        /// <summary>
        /// Stays default when entries appear before any Variant line and Parse creates the variant
        /// itself.
        /// </summary>
        public string Name = "default";
        public List<TargetFile> Files = new List<TargetFile>();
        public List<string> Markers = new List<string>();
        public List<AddFile> Adds = new List<AddFile>();
        public List<RegionEntry> Regions = new List<RegionEntry>();
        public List<RegionEntry> Inplace = new List<RegionEntry>();
        public List<AppendEntry> Appends = new List<AppendEntry>();
        public string ModsXml;
        public string ModFolder;
        public string ModName;
        public string BlModule;
        /// <summary>
        /// Replaced only when a Bannerlord line has a non-empty second field.
        /// </summary>
        public string BlLanguage = "Arabic";
        public List<string> BlRequire = new List<string>();
        public List<string> BlConflict = new List<string>();
    }

    public class GameConfig
    {
        public string Id, Name;
        public string Version = "1.0";
        public string Platforms = "";
        public List<string> SteamFolders = new List<string>();
        public List<string> RegistryPaths = new List<string>();
        public List<string> KnownPaths = new List<string>();
        public List<string> Processes = new List<string>();
        public string DoneNote = "";
        public List<Variant> Variants = new List<Variant>();

        /// <summary>
        /// Throws InvalidOperationException when no resource named game.ini exists in the running
        /// assembly; both streams are disposed by the using blocks even if Parse throws.
        /// </summary>
        public static GameConfig Load()
        {
            using (Stream s = System.Reflection.Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("game.ini"))
            {
                if (s == null) throw new InvalidOperationException("ملف إعدادات اللعبة مفقود");
                using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                    return Parse(r.ReadToEnd());
            }
        }

        /// <summary>
        /// Splitting on newline alone leaves a carriage return from CRLF text, which Trim then
        /// removes. Blank lines, lines starting with #, lines without = and unknown keys are
        /// skipped. Only the first = splits, so values may contain =. Too few pipe fields throw
        /// IndexOutOfRangeException and bad numbers throw FormatException, which ends the whole
        /// parse.
        /// </summary>
        public static GameConfig Parse(string text)
        {
            GameConfig g = new GameConfig();
            // Entry keys add to this variant and each Variant line replaces it, so every entry
            // belongs to the nearest Variant line above it.
            Variant cur = null;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).Trim();
                string val = line.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "Id": g.Id = val; break;
                    case "Name": g.Name = val; break;
                    case "Version": g.Version = val; break;
                    case "Platforms": g.Platforms = val; break;
                    // Repeated keys append, so several SteamFolder, Registry, KnownPath or Process
                    // lines build lists in file order.
                    case "SteamFolder": g.SteamFolders.Add(val); break;
                    case "Registry": g.RegistryPaths.Add(val); break;
                    case "KnownPath": g.KnownPaths.Add(val); break;
                    case "Process": g.Processes.Add(val); break;
                    // Turns the two characters backslash and n into a real newline, so a
                    // multi-line note fits on one settings line.
                    case "DoneNote": g.DoneNote = val.Replace("\\n", "\n"); break;
                    case "Variant":
                        // Same-named Variant lines are not merged; each one starts a separate
                        // variant.
                        cur = new Variant { Name = val };
                        g.Variants.Add(cur);
                        break;
                    case "File":
                        // Entry keys before any Variant line create one default variant, and later
                        // entries reuse it through cur.
                        if (cur == null) { cur = new Variant(); g.Variants.Add(cur); }
                        string[] f = val.Split('|');
                        cur.Files.Add(new TargetFile {
                            RelPath = f[0], OrigMd5 = f[1], OrigSize = long.Parse(f[2]),
                            ArMd5 = f[3], ArSize = long.Parse(f[4]), FwdRes = f[5],
                            RevRes = (f.Length > 6 && f[6].Length > 0) ? f[6] : null });
                        break;
                    case "Marker":
                        if (cur == null) { cur = new Variant(); g.Variants.Add(cur); }
                        cur.Markers.Add(val);
                        break;
                    case "Add":
                        if (cur == null) { cur = new Variant(); g.Variants.Add(cur); }
                        string[] a = val.Split('|');
                        cur.Adds.Add(new AddFile {
                            RelPath = a[0], Md5 = a[1], Size = long.Parse(a[2]), Res = a[3],
                            Shared = a.Length > 4 && a[4] == "1" });
                        break;
                    case "Region":
                    case "Inplace":
                        {
                            if (cur == null) { cur = new Variant(); g.Variants.Add(cur); }
                            string[] p = val.Split('|');
                            RegionEntry r = new RegionEntry {
                                RelPath = p[0], FileSize = long.Parse(p[1]), Offset = long.Parse(p[2]),
                                Length = int.Parse(p[3]), OrigMd5 = p[4], ArMd5 = p[5], Res = p[6] };
                            if (p.Length > 7)
                                foreach (string om in p[7].Split(','))
                                    if (om.Trim().Length > 0) r.OldArMd5.Add(om.Trim());
                            (key == "Region" ? cur.Regions : cur.Inplace).Add(r);
                        }
                        break;
                    case "Append":
                        if (cur == null) { cur = new Variant(); g.Variants.Add(cur); }
                        string[] ap = val.Split('|');
                        cur.Appends.Add(new AppendEntry {
                            RelDat = ap[0], RelFat = ap[1], OrigDatSize = long.Parse(ap[2]),
                            OrigFatMd5 = ap[3], ArFatMd5 = ap[4], BlobSize = long.Parse(ap[5]),
                            BlobMd5 = ap[6], BlobRes = ap[7], FatFwdRes = ap[8],
                            FatRevRes = (ap.Length > 9 && ap[9].Length > 0) ? ap[9] : null });
                        break;
                    case "ModsXml":
                        if (cur == null) { cur = new Variant(); g.Variants.Add(cur); }
                        string[] mx = val.Split('|');
                        cur.ModsXml = mx[0];
                        cur.ModFolder = mx[1];
                        // ModName falls back to the folder, so ModsXml=a|b gives ModFolder b and
                        // ModName b.
                        cur.ModName = mx.Length > 2 ? mx[2] : mx[1];
                        break;
                    case "Bannerlord":
                        if (cur == null) { cur = new Variant(); g.Variants.Add(cur); }
                        string[] bl = val.Split('|');
                        cur.BlModule = bl[0];
                        // For Bannerlord=M||X,Y the empty second field keeps the language at its
                        // default and BlRequire gets X and Y, while BlConflict stays empty.
                        if (bl.Length > 1 && bl[1].Length > 0) cur.BlLanguage = bl[1];
                        if (bl.Length > 2)
                            foreach (string d in bl[2].Split(','))
                                if (d.Trim().Length > 0) cur.BlRequire.Add(d.Trim());
                        if (bl.Length > 3)
                            foreach (string d in bl[3].Split(','))
                                if (d.Trim().Length > 0) cur.BlConflict.Add(d.Trim());
                        break;
                    case "OldAr":
                        // An OldAr line before any variant is ignored. Otherwise it matches paths
                        // case-insensitively against files already in the current variant and adds
                        // to every match, or to none. For OldAr=data/x.bin|abc|100, a File with
                        // path DATA/X.BIN gains abc and 100.
                        if (cur == null) break;
                        string[] o = val.Split('|');
                        foreach (TargetFile tf in cur.Files)
                            if (string.Equals(tf.RelPath, o[0], StringComparison.OrdinalIgnoreCase))
                            {
                                tf.OldArMd5.Add(o[1]);
                                tf.OldArSize.Add(long.Parse(o[2]));
                            }
                        break;
                }
            }
            // Text with no Variant line and no entry line is rejected, so a returned config always
            // has at least one variant.
            if (g.Variants.Count == 0) throw new InvalidOperationException("لا توجد ملفات تعريب في الإعدادات");
            return g;
        }

        /// <summary>
        /// Throws instead of returning null, so callers can read the result directly; the caller
        /// owns the stream and must dispose it.
        /// </summary>
        public static Stream OpenResource(string name)
        {
            Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            if (s == null) throw new InvalidOperationException("ملف التعريب مفقود داخل البرنامج: " + name);
            return s;
        }
    }
}
