/*
 * Reads the id and version from the package's .nuspec and copies the package into the release
 * folder as a full release. When RELEASES lists an older full release of the same id, it also
 * builds a delta against the newest of them. Finally it rebuilds RELEASES from all the package
 * files in the folder. Every exception is logged and becomes exit code -1.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NLog;
using NuGet;
using Squirrel.Update.Entities.Verbs;

namespace Squirrel.Update.Entities.Jobs
{
    /// <summary>
    /// Adds a package to a release folder as &lt;Id&gt;-&lt;version&gt;-full.nupkg and, after an older
    /// full release of the same id, as a delta holding each file that is new or changed since, whole.
    /// Then rewrites RELEASES for every release in the folder.
    /// </summary>
    public class ReleasifyJobWithExtendedDeltaProvider : BaseJob
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public override Task<int> Run(OptionsBase options)
        {
            var opts = (ReleasifyOptions) options;
            try
            {
                var directory = opts.ReleaseDirectory;
                string id, version;
                using (var package = ZipFile.OpenRead(opts.Package))
                {
                    // Takes the first entry whose name ends in .nuspec. With none, the exception
                    // below is caught and the result is -1.
                    var nuspec = package.Entries.FirstOrDefault(e => e.FullName.EndsWith(".nuspec"))
                        ?? throw new InvalidDataException("The package has no .nuspec: " + opts.Package);
                    using (var stream = nuspec.Open())
                    {
                        // Matching on LocalName ignores the nuspec's XML namespace. First throws
                        // when id or version is missing, which also ends in -1.
                        var elements = XDocument.Load(stream).Descendants().ToList();
                        id = elements.First(e => e.Name.LocalName == "id").Value;
                        version = elements.First(e => e.Name.LocalName == "version").Value;
                    }
                }

                Directory.CreateDirectory(directory);
                var releasesFile = Path.Combine(directory, "RELEASES");
                // Picks the highest lower version among the full releases of this id. For example,
                // with 1.0.0 and 1.1.0 listed and 1.2.0 being released, the delta is built against
                // 1.1.0. Equal or newer versions are ignored.
                var previous = File.Exists(releasesFile)
                    ? ReleaseEntry.ParseReleaseFile(File.ReadAllText(releasesFile))
                        .Where(r => !r.IsDelta && r.PackageName == id && r.Version < SemanticVersion.Parse(version))
                        .OrderBy(r => r.Version).LastOrDefault()
                    : null;

                var full = Path.Combine(directory, $"{id}-{version}-full.nupkg");
                // Releasing the same version again overwrites its full package.
                File.Copy(opts.Package, full, true);
                // The first release of an id gets no delta.
                if (previous != null)
                    WriteDelta(Path.Combine(directory, previous.Filename), full, Path.Combine(directory, $"{id}-{version}-delta.nupkg"));

                // RELEASES is written from the files actually present, not from its old text. It
                // is sorted by version, with the full release before the delta of the same
                // version, because false sorts before true.
                var releases = Directory.GetFiles(directory, "*-full.nupkg").Concat(Directory.GetFiles(directory, "*-delta.nupkg"))
                    .Select(ReleaseEntry.GenerateFromFile).OrderBy(r => r.Version).ThenBy(r => r.IsDelta);
                File.WriteAllLines(releasesFile, releases.Select(r => r.EntryAsString));
                Logger.Info($"Released {id} {version} into {directory}");
                return Task.FromResult(0);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to releasify " + opts.Package);
                return Task.FromResult(-1);
            }
        }

        private static void WriteDelta(string previousPath, string fullPath, string deltaPath)
        {
            // ZipFile.Open in Create mode fails when the file exists, so any delta left from an
            // earlier run of this version is deleted first.
            File.Delete(deltaPath);
            using (var previous = ZipFile.OpenRead(previousPath))
            using (var current = ZipFile.OpenRead(fullPath))
            using (var delta = ZipFile.Open(deltaPath, ZipArchiveMode.Create))
            {
                // Holds every file of the previous package in memory, keyed by entry name.
                // ToDictionary throws if two entries have the same name.
                var previousFiles = previous.Entries.ToDictionary(e => e.FullName, ReadAll);
                foreach (var entry in current.Entries)
                {
                    var bytes = ReadAll(entry);
                    // Skips files that are byte-for-byte equal. Files removed since the previous
                    // release leave no trace in the delta.
                    if (previousFiles.TryGetValue(entry.FullName, out var previousBytes) && previousBytes.SequenceEqual(bytes))
                        continue;

                    // A changed or new file is stored whole, not as a binary difference.
                    using (var stream = delta.CreateEntry(entry.FullName).Open())
                        stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Returns the entry's decompressed content as one array.
        /// </summary>
        private static byte[] ReadAll(ZipArchiveEntry entry)
        {
            using (var stream = entry.Open())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
