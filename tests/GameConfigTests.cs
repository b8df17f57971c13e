/*
 * Tests of GameConfig: Parse and the rules its comments state, Load of the shipped game.ini, and
 * OpenResource of the resource that game.ini names.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using CysaLix.Installer;

namespace CysaLix.Installer.Tests
{
    /// <summary>
    /// Each test builds settings text inline and checks what GameConfig.Parse puts into GameConfig
    /// and its Variant lists; the last two tests depend on the settings that Load reads, whose Id
    /// is sample.
    /// </summary>
    public class GameConfigTests
    {
        [Test]
        public void ParseFillsGameAndVariants()
        {
            // Entry fields are split on '|' in a fixed order: File is RelPath, OrigMd5, OrigSize,
            // ArMd5, ArSize, FwdRes, RevRes; Add is RelPath, Md5, Size, Res; Region is RelPath,
            // FileSize, Offset, Length, OrigMd5, ArMd5, Res.
            GameConfig g = GameConfig.Parse(
                "Id=g1\nName=Game\nVersion=2.0\nPlatforms=steam\nProcess=game.exe\n" +
                "Variant=Steam\nFile=data/a.bin|m1|10|m2|12|fwd|rev\nAdd=data/n.bin|m3|5|add\n" +
                "Variant=Gog\nRegion=data/b.bin|100|16|4|m4|m5|reg\nMarker=data/m.txt\n");
            Assert.AreEqual("g1", g.Id);
            Assert.AreEqual("Game", g.Name);
            Assert.AreEqual("2.0", g.Version);
            Assert.AreEqual("steam", g.Platforms);
            CollectionAssert.AreEqual(new[] { "game.exe" }, g.Processes);
            CollectionAssert.AreEqual(new[] { "Steam", "Gog" }, g.Variants.Select(v => v.Name));
            TargetFile f = g.Variants[0].Files.Single();
            Assert.AreEqual("data/a.bin", f.RelPath);
            Assert.AreEqual("m1", f.OrigMd5);
            Assert.AreEqual(10, f.OrigSize);
            Assert.AreEqual("m2", f.ArMd5);
            Assert.AreEqual(12, f.ArSize);
            Assert.AreEqual("fwd", f.FwdRes);
            Assert.AreEqual("rev", f.RevRes);
            AddFile a = g.Variants[0].Adds.Single();
            Assert.AreEqual("data/n.bin", a.RelPath);
            Assert.AreEqual("m3", a.Md5);
            Assert.AreEqual(5, a.Size);
            Assert.AreEqual("add", a.Res);
            RegionEntry r = g.Variants[1].Regions.Single();
            Assert.AreEqual("data/b.bin", r.RelPath);
            Assert.AreEqual(100, r.FileSize);
            Assert.AreEqual(16, r.Offset);
            Assert.AreEqual(4, r.Length);
            Assert.AreEqual("m4", r.OrigMd5);
            Assert.AreEqual("m5", r.ArMd5);
            Assert.AreEqual("reg", r.Res);
            CollectionAssert.AreEqual(new[] { "data/m.txt" }, g.Variants[1].Markers);
        }

        [Test]
        public void EntriesGoToTheNearestVariantAboveThem()
        {
            // Marker and File lines that come before any Variant line go into a variant named
            // default. A repeated Variant=X opens a second variant with the same name rather than
            // merging, so three variants result.
            GameConfig g = GameConfig.Parse(
                "Marker=a\nFile=x|m|1|n|2|r\nVariant=X\nMarker=b\nVariant=X\nMarker=c\n");
            CollectionAssert.AreEqual(new[] { "default", "X", "X" }, g.Variants.Select(v => v.Name));
            CollectionAssert.AreEqual(new[] { "a" }, g.Variants[0].Markers);
            Assert.AreEqual(1, g.Variants[0].Files.Count);
            CollectionAssert.AreEqual(new[] { "b" }, g.Variants[1].Markers);
            CollectionAssert.AreEqual(new[] { "c" }, g.Variants[2].Markers);
        }

        [Test]
        public void FileAndAddOptionalFields()
        {
            // A missing seventh File field and an empty one both leave RevRes null. Add's fifth
            // field sets Shared only for "1", so "true" and an absent field both give false.
            Variant v = GameConfig.Parse(
                "File=a|m|1|n|2|fwd\nFile=b|m|1|n|2|fwd|\n" +
                "Add=a|m|1|r\nAdd=b|m|1|r|1\nAdd=c|m|1|r|true\n").Variants[0];
            Assert.IsNull(v.Files[0].RevRes);
            Assert.IsNull(v.Files[1].RevRes);
            CollectionAssert.AreEqual(new[] { false, true, false }, v.Adds.Select(a => a.Shared));
        }

        [Test]
        public void RegionAndInplaceFillTheirOwnLists()
        {
            // Inplace takes Region's seven fields plus an eighth comma list of OldArMd5. The blank
            // item in "x, ,y" is dropped, giving x and y. A Region line without that list gets an
            // empty list, not null.
            Variant v = GameConfig.Parse(
                "Region=a|100|16|4|m|n|r\nInplace=b|200|8|2|m|n|r|x, ,y\n").Variants[0];
            Assert.AreEqual("a", v.Regions.Single().RelPath);
            CollectionAssert.IsEmpty(v.Regions[0].OldArMd5);
            Assert.AreEqual("b", v.Inplace.Single().RelPath);
            CollectionAssert.AreEqual(new[] { "x", "y" }, v.Inplace[0].OldArMd5);
        }

        [Test]
        public void AppendFatRevResIsOptional()
        {
            // Append fields are RelDat, RelFat, OrigDatSize, OrigFatMd5, ArFatMd5, BlobSize,
            // BlobMd5, BlobRes, FatFwdRes and an optional tenth FatRevRes.
            Variant v = GameConfig.Parse(
                "Append=d|f|100|m1|m2|50|m3|blob|ffwd\nAppend=d|f|100|m1|m2|50|m3|blob|ffwd|frev\n")
                .Variants[0];
            AppendEntry e = v.Appends[0];
            Assert.AreEqual("d", e.RelDat);
            Assert.AreEqual("f", e.RelFat);
            Assert.AreEqual(100, e.OrigDatSize);
            Assert.AreEqual("m1", e.OrigFatMd5);
            Assert.AreEqual("m2", e.ArFatMd5);
            Assert.AreEqual(50, e.BlobSize);
            Assert.AreEqual("m3", e.BlobMd5);
            Assert.AreEqual("blob", e.BlobRes);
            Assert.AreEqual("ffwd", e.FatFwdRes);
            Assert.IsNull(e.FatRevRes);
            Assert.AreEqual("frev", v.Appends[1].FatRevRes);
        }

        [Test]
        public void ModsXmlAndBannerlordFields()
        {
            // When ModsXml has no third field, ModName falls back to the folder. In Bannerlord, an
            // empty language becomes Arabic, and require and conflict are comma lists with spaces
            // trimmed and empty items dropped. A missing conflict field gives an empty list.
            GameConfig g = GameConfig.Parse(
                "Variant=A\nModsXml=a.xml|folder\nBannerlord=M||X, Y\n" +
                "Variant=B\nModsXml=b.xml|folder|Name\nBannerlord=N|French|X|Z,,W\n");
            Variant a = g.Variants[0], b = g.Variants[1];
            Assert.AreEqual("a.xml", a.ModsXml);
            Assert.AreEqual("folder", a.ModFolder);
            Assert.AreEqual("folder", a.ModName);
            Assert.AreEqual("Name", b.ModName);
            Assert.AreEqual("M", a.BlModule);
            Assert.AreEqual("Arabic", a.BlLanguage);
            CollectionAssert.AreEqual(new[] { "X", "Y" }, a.BlRequire);
            CollectionAssert.IsEmpty(a.BlConflict);
            Assert.AreEqual("French", b.BlLanguage);
            CollectionAssert.AreEqual(new[] { "X" }, b.BlRequire);
            CollectionAssert.AreEqual(new[] { "Z", "W" }, b.BlConflict);
        }

        [Test]
        public void OldArMatchesFilesAlreadyInTheCurrentVariant()
        {
            // OldAr=path|md5|size attaches to Files that are already listed in the current variant
            // and whose RelPath matches ignoring case. Here the first two Files get abc and 100.
            // The "other" File and the File listed after the OldAr line keep empty lists, and the
            // OldAr lines under W and before any variant match nothing.
            GameConfig g = GameConfig.Parse(
                "OldAr=data/x.bin|zz|9\nVariant=V\n" +
                "File=data/x.bin|m|1|n|2|r\nFile=DATA/X.BIN|m|1|n|2|r\nFile=other|m|1|n|2|r\n" +
                "OldAr=data/x.bin|abc|100\nFile=data/x.bin|m|1|n|2|r\n" +
                "Variant=W\nOldAr=data/x.bin|yy|5\n");
            // The count of two shows that a leading OldAr, unlike Marker or File, opens no default
            // variant.
            Assert.AreEqual(2, g.Variants.Count);
            var files = g.Variants[0].Files;
            for (int i = 0; i < 2; i++)
            {
                CollectionAssert.AreEqual(new[] { "abc" }, files[i].OldArMd5);
                CollectionAssert.AreEqual(new[] { 100L }, files[i].OldArSize);
            }
            CollectionAssert.IsEmpty(files[2].OldArMd5);
            CollectionAssert.IsEmpty(files[3].OldArMd5);
        }

        [Test]
        public void LinesAreTrimmedSkippedAndSplitAtTheFirstEquals()
        {
            // Lines are trimmed of \r. Lines starting with #, blank lines, lines without '=' and
            // unknown keys are skipped. The key ends at the first '=', so Name keeps "a=b".
            // Repeated list keys accumulate in file order.
            GameConfig g = GameConfig.Parse(
                "# Id=comment\r\nId=g\r\nName=a=b\r\n\r\nno equals\r\nUnknown=1\r\n" +
                "SteamFolder=S1\r\nSteamFolder=S2\r\nRegistry=R1\r\nRegistry=R2\r\n" +
                "KnownPath=K1\r\nKnownPath=K2\r\nProcess=P1\r\nProcess=P2\r\n" +
                "DoneNote=one\\ntwo\r\nMarker=m\r\n");
            Assert.AreEqual("g", g.Id);
            Assert.AreEqual("a=b", g.Name);
            CollectionAssert.AreEqual(new[] { "S1", "S2" }, g.SteamFolders);
            CollectionAssert.AreEqual(new[] { "R1", "R2" }, g.RegistryPaths);
            CollectionAssert.AreEqual(new[] { "K1", "K2" }, g.KnownPaths);
            CollectionAssert.AreEqual(new[] { "P1", "P2" }, g.Processes);
            // The C# literal holds a backslash followed by n, and Parse turns that pair into a
            // real newline.
            Assert.AreEqual("one\ntwo", g.DoneNote);
            CollectionAssert.AreEqual(new[] { "m" }, g.Variants.Single().Markers);
        }

        /// <summary>
        /// Text with only Id and Name yields no variant and throws. A File with five fields fails
        /// when the sixth is read. A non-numeric size fails number parsing.
        /// </summary>
        [TestCase("Id=g\nName=n\n", typeof(InvalidOperationException))]
        [TestCase("File=a|m|1|n|2\n", typeof(IndexOutOfRangeException))]
        [TestCase("Add=a|m|big|r\n", typeof(FormatException))]
        public void BadTextThrows(string text, Type expected)
        {
            Assert.Throws(expected, () => GameConfig.Parse(text));
        }

        [Test]
        public void LoadReadsTheShippedSettings()
        {
            GameConfig g = GameConfig.Load();
            Assert.AreEqual("sample", g.Id);
            Assert.AreEqual("Sample Game", g.Name);
            // Ties the test to the bundled settings, which hold one variant with one File.
            Assert.AreEqual("sample_ar.txt", g.Variants.Single().Files.Single().FwdRes);
        }

        [Test]
        public void OpenResourceOpensTheNamedResource()
        {
            TargetFile f = GameConfig.Load().Variants[0].Files[0];
            using (Stream s = GameConfig.OpenResource(f.FwdRes))
                Assert.AreEqual(f.ArSize, s.Length);
            Assert.Throws<InvalidOperationException>(() => GameConfig.OpenResource("missing.bin"));
        }
    }
}
