/*
 * Keeps the program's data as JSON files in one folder (by default %ProgramData%\Pelrevo\FAT):
 * each finished scan operation with its results under Scans\<operation uid>.json, and each named
 * setting as <name>.json. Interface-typed members are read back as the program's own classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FAT.Application.Models;
using FAT.Application.Models.Apt;
using Newtonsoft.Json;

namespace FAT.Application.Services
{
    public interface IDataService
    {
        void SaveScanOperationResult(ScanOperationResult result);

        IList<ScanOperationResult> LoadScanOperationResults();

        T LoadSettings<T>(string name) where T : class;

        void SaveSettings(string name, object value);
    }

    public class DataService : IDataService
    {
        /// <summary>
        /// Every read and write goes through these settings. Output is indented, and the converter
        /// turns interface-typed members into the program's classes on read. Writing uses
        /// Json.NET's own handling, because the converter declines to write.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            Converters = { new ConcreteTypeConverter() }
        };

        /// <summary>
        /// ScansFolder and every settings path are built from this property at each call, so
        /// changing it affects the next save or load.
        /// </summary>
        public string Folder { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelrevo", "FAT");

        private string ScansFolder => Path.Combine(Folder, "Scans");

        public void SaveScanOperationResult(ScanOperationResult result)
        {
            // The file is named by the operation uid, so saving the same operation again replaces
            // its earlier file instead of adding a second one.
            Write(Path.Combine(ScansFolder, result.ScanOperation.OperationUid + ".json"), result);
        }

        /// <summary>
        /// Newest first.
        /// </summary>
        public IList<ScanOperationResult> LoadScanOperationResults()
        {
            // The Scans folder only appears after the first save, so before then an empty list is
            // returned instead of letting GetFiles throw.
            if (!Directory.Exists(ScansFolder))
                return new List<ScanOperationResult>();
            // Every file is read and parsed before the sort. An exception from reading or parsing
            // any one file propagates out of this call, because nothing here catches it.
            return Directory.GetFiles(ScansFolder, "*.json")
                .Select(f => JsonConvert.DeserializeObject<ScanOperationResult>(File.ReadAllText(f), Settings))
                .OrderByDescending(r => r.ScanOperation.Started)
                .ToList();
        }

        public T LoadSettings<T>(string name) where T : class
        {
            var file = Path.Combine(Folder, name + ".json");
            // A missing file gives null, not a default instance, so callers supply their own
            // default. The name becomes the file name unchanged: "Columns" maps to
            // Folder\Columns.json.
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file), Settings) : null;
        }

        public void SaveSettings(string name, object value)
        {
            Write(Path.Combine(Folder, name + ".json"), value);
        }

        private static void Write(string file, object value)
        {
            // CreateDirectory does nothing when the folder already exists, so the first save of
            // each kind creates Folder or Scans on demand.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // WriteAllText replaces an existing file of the same name in full.
            File.WriteAllText(file, JsonConvert.SerializeObject(value, Settings));
        }

        /// <summary>
        /// Json.NET cannot create an instance of an interface. This converter is consulted for the
        /// interface types in its map and reads each one as its mapped class.
        /// </summary>
        private class ConcreteTypeConverter : JsonConverter
        {
            private static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
            {
                { typeof(IScanOperation), typeof(ScanOperation) },
                { typeof(IFatScanComputerResult), typeof(FatScanComputerResult) },
                { typeof(IFatFileResult), typeof(FatFileResult) }
            };

            /// <summary>
            /// Returning false means Json.NET never calls WriteJson, so these values are serialized
            /// by the default handling.
            /// </summary>
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                // Only an exact type match counts. Members typed as the concrete class, or as any
                // interface not in the map, are left to the default handling.
                return Concrete.ContainsKey(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // The concrete type is not a key of the map, so this inner call does not come back
                // into the converter.
                return serializer.Deserialize(reader, Concrete[objectType]);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
