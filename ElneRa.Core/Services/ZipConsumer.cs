/*
 * Persists an object as indented JSON in a single AES-256 encrypted bc.json entry of a zip in the
 * executable's directory and reads it back, with helpers that bundle arbitrary files into a zip
 * and dump bc.json to a text file. Save and GetZippedObject must agree on the entry name, the
 * password and Encoding.Default, because the bytes are written and decoded with the machine's
 * default code page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zip;
using Ionic.Zlib;
using Newtonsoft.Json;

namespace ElneRa.Core.Services
{
    public class ZipConsumer
    {
        protected static string DefaultPath(string fileName)
        {
            // Joins with a literal backslash, so the result is a Windows-style path such as the
            // execution directory followed by \startup.zip.
            return Utilities.GetExecutionDirectory + "\\" + fileName;
        }

        public void Save(string fileName, object obj, string key)
        {
            var contents = JsonConvert.SerializeObject(obj, Formatting.Indented);

            // File.Create truncates an existing file, so each Save replaces the whole archive
            // rather than adding to it.
            using (var output = File.Create(DefaultPath(fileName)))
            {
                using (var zipOutput = new ZipOutputStream(output))
                {
                    zipOutput.CompressionLevel = CompressionLevel.Level3;
                    // Password and encryption are set before PutNextEntry so that the entry
                    // written next is encrypted with them.
                    zipOutput.Password = key;
                    zipOutput.Encryption = EncryptionAlgorithm.WinZipAes256;
                    var entry = zipOutput.PutNextEntry("bc.json");
                    var bytes = Encoding.Default.GetBytes(contents);
                    zipOutput.Write(bytes, 0, bytes.Length);
                }
            }
        }

        public static void ZipFiles(IEnumerable<FileInfo> files, string outputFile, string key = null)
        {
            using (var output = File.Create(outputFile))
            {
                using (var zipOutput = new ZipOutputStream(output))
                {
                    zipOutput.CompressionLevel = CompressionLevel.Level3;
                    // With no key the archive is written unencrypted.
                    if (key != null)
                    {
                        zipOutput.Password = key;
                        zipOutput.Encryption = EncryptionAlgorithm.WinZipAes256;
                    }

                    foreach (var file in files)
                    {
                        // Entries use only the file name, so any folder structure is flattened.
                        var entry = zipOutput.PutNextEntry(file.Name);
                        byte[] bytes = File.ReadAllBytes(file.FullName);
                        zipOutput.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        public T GetZippedObject<T>(string fileName, string key)
        {
            var file = new FileInfo(DefaultPath(fileName));
            // A missing file returns default(T), which is null for StartupData, instead of
            // throwing.
            if (!file.Exists)
                return default(T);

            try
            {
                using (var zip = ZipFile.Read(DefaultPath(fileName)))
                {
                    using (var stream = new MemoryStream())
                    {
                        var entry = zip["bc.json"];

                        entry.ExtractWithPassword(stream, key);
                        // ToArray copies the whole buffer regardless of the stream position, so no
                        // rewind is needed after extraction.
                        return JsonConvert.DeserializeObject<T>(System.Text.Encoding.Default.GetString(stream.ToArray()));

                    }
                }
            }
            catch (Exception ex)
            {
                // Shows a message box and logs, then rethrows, so callers still see the failure.
                System.Windows.MessageBox.Show(fileName + " seems to be corrupt. Please delete it", ":-(");
                Logger.Log(ex);
                throw ex;
            }
        }

        public static void Unzip(string fileName, string key, string outname)
        {
            try
            {
                using (var zip = ZipFile.Read(DefaultPath(fileName)))
                {
                    using (var stream = new MemoryStream())
                    {
                        var entry = zip["bc.json"];
                        entry.ExtractWithPassword(stream, key);
                        StreamReader reader = new StreamReader(stream);
                        // Extraction leaves the position at the end; rewinding lets the reader
                        // return the JSON instead of an empty string.
                        stream.Position = 0;
                        var json = reader.ReadToEnd();
                        System.IO.File.WriteAllText(outname,json);
                    }
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(fileName + " caused an error", ":-(");
                // The caught exception is not attached, so callers receive only a plain Exception
                // after the message box.
                throw new Exception();
            }
        }
    }
}
