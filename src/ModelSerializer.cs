/*
 * Stores IModel objects as XML, either as strings or as one file per object in a folder database.
 * Each type gets a subfolder under dbDir named by its full type name. Each object gets a file
 * named by its id, with the short type name as extension. Save, Load, Exists and ListIds all build
 * paths through the same helpers, so they agree on this layout.
 */
using MELDENEX;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MELDENEX {
    public static class ModelSerializer {

        // String

        public static string Serialize<T>(T obj) where T : IModel {
            string output = null;
            var serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter()) {
                serializer.Serialize(writer, obj);
                output = writer.ToString();
            }
            return output;
        }

        public static T Deserialize<T>(string data) where T : IModel {
            var serializer = new XmlSerializer(typeof(T));
            T model = default(T);

            using (StringReader reader = new StringReader(data)) {
                // Throws if the text is not XML for T; the cast gives the result type T.
                model = (T)serializer.Deserialize(reader);
            }

            return model;
        }

        // Save


        public static void Save<T>(string dbDir, T obj) where T : IModel {
            var serializer = new XmlSerializer(typeof(T));

            // Get the directory for this type
            string typeDir = GetDirectoryForType<T>(dbDir);
            // The type folder is made on first save, so Load and ListIds can find it later.
            if (!Directory.Exists(typeDir)) {
                Directory.CreateDirectory(typeDir);
            }

            // Example: a model of type MELDENEX.Foo with id 42 goes to dbDir/MELDENEX.Foo/42.Foo.
            string file = GetFileForId<T>(typeDir, obj.id);

            // StreamWriter replaces an existing file, so saving the same id again overwrites the
            // earlier record.
            using (StreamWriter writer = new StreamWriter(file)) {
                serializer.Serialize(writer, obj);
            }
        }

        // Load

        public static T LoadAt<T>(string targetFile) where T : IModel {
            var serializer = new XmlSerializer(typeof(T));
            T model = default(T);

            using (StreamReader reader = new StreamReader(targetFile)) {
                model = (T)serializer.Deserialize(reader);
            }

            return model;
        }

        /// <summary>
        /// Needs a file written by Save for the same T and id; if it is missing, the StreamReader
        /// throws rather than returning default.
        /// </summary>
        public static T Load<T>(string dbDir, string id) where T : IModel {
            var serializer = new XmlSerializer(typeof(T));

            // Get the directory for this type
            string typeDir = GetDirectoryForType<T>(dbDir);

            // Get the file for this id
            string file = GetFileForId<T>(typeDir, id);

            T model = default(T);

            // Load 
            using (StreamReader reader = new StreamReader(file)) {
                model = (T)serializer.Deserialize(reader);
            }

            return model;
        }

        public static bool Exists<T>(string dbDir, string id) {
            // Get the directory for this type
            string typeDir = GetDirectoryForType<T>(dbDir);

            // Get the file for this id
            string file = GetFileForId<T>(typeDir, id);

            return File.Exists(file);
        }

        public static string[] ListIds<T>(string dbDir) {

            // Get the directory for this type
            string typeDir = GetDirectoryForType<T>(dbDir);

            // A type that was never saved has no folder, so this gives an empty list instead of an
            // exception.
            if (!Directory.Exists(typeDir))
                return new string[0];

            var files = Directory.GetFiles(typeDir, "*." + typeof(T).Name);

            return files.ConvertAll(path => {
                var info = new FileInfo(path);

                var name = info.Name;
                // Cuts the dot and type name off the file name: for 42.Foo it keeps 6 - 3 - 1 = 2
                // characters, giving 42.
                return name.Substring(0, name.Length - typeof(T).Name.Length - 1);
            });
        }

        /// <summary>
        /// One file that can't be read makes the whole call throw.
        /// </summary>
        public static T[] ListModels<T>(string dbDir) where T : IModel {

            var models = new List<T>();

            foreach (var id in ListIds<T>(dbDir)) {
                models.Add(Load<T>(dbDir, id));
            }

            return models.ToArray();
        }

        // Helpers

        public static string GetDirectoryForType<T>(string dbDir) {
            // The folder uses the full type name with its namespace, while file extensions use
            // only the short Name.
            return Path.Combine(dbDir, typeof(T).ToString());
        }

        public static string GetFileForId<T>(string typeDir, string id) {
            return GetFileForId(typeDir, id, "." + typeof(T).Name);
        }

        public static string GetFileForId(string typeDir, string id, string ext) {
            return Path.Combine(typeDir, id + ext);
        }
    }
}
